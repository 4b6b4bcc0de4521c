using UnityEngine;

/// <summary>
/// Shifts this object left by half the text width minus offsetX, e.g. width 300 and offset 210
/// gives x = -(150 - 210) = 60.
/// </summary>
public class UIButton_CenterText : MonoBehaviour
{
    public GameObject text;

    private UIWidget w;
    private float currentSize;

    public float offsetX = 210;
    private void Awake()
    {
        w = text.GetComponent<UIWidget>();
    }
    public void UpdateBtn()
    {
        var fff = w.localSize;
        
        // Repositions only when the width changed since the last call.
        if (fff.x != currentSize)
        {
            transform.localPosition = Vector3.left * (w.localSize.x / 2 - offsetX);
            currentSize = w.localSize.x;
        }
    }
}
