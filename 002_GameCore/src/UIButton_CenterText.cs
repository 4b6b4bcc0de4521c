/*
 * Moves this object left by half the text widget's width minus offsetX, and recomputes only when
 * the width has changed since the last call.
 */
using UnityEngine;

public class UIButton_CenterText : MonoBehaviour
{
    public GameObject text;

    private UIWidget widget;
    private float lastWidth;

    public float offsetX = 210;
    private void Awake()
    {
        widget = text.GetComponent<UIWidget>();
    }
    public void UpdateBtn()
    {
        if (widget.localSize.x != lastWidth)
        {
            transform.localPosition = Vector3.left * (widget.localSize.x / 2 - offsetX);
            lastWidth = widget.localSize.x;
        }
    }
}
