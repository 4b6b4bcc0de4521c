using GameCore.Common.Game.Items;
using GameCore.Data;
using Galvaro.Tools;
using UnityEngine;

/// <summary>
/// The hints of the menus: a speech bubble by a widget (SetSpeachText), a bubble with the
/// experience and gold of a reward (SetProgressText), and the description of an item shown while
/// the item is held down (ShowItemDescription). A bubble stays for the seconds it was given; a
/// new one replaces the one shown.
/// </summary>
public class TooltipManager : MonoBehaviour
{
    public enum BubbleDir
    {
        /// <summary>
        /// Above the target, moved sideways as far as needed to stay on the screen.
        /// </summary>
        Up_HorizontalAuto
    }

    /// <summary>
    /// Seconds a reward bubble stays.
    /// </summary>
    const float progressDuration = 5f;
    /// <summary>
    /// Half the width of a bubble, kept between its centre and the screen edge.
    /// </summary>
    const float bubbleHalfWidth = 200f;

    public GameObject objSpeach;
    public UILabel labelSpeach;
    public GameObject objProgress;
    public UILabel labelProgress;
    public UILabel labelProgressExp;
    public UILabel labelProgressGold;
    public GameObject objItemDescription;
    public UILabel labelItemTitle;
    public UILabel labelItemDescription;

    /// <summary>
    /// The item being held down for its description; the description is shown only while this is
    /// set, so clearing it (on release, drag or click) closes the description.
    /// </summary>
    public GameObject objPressDescription;

    static TooltipManager _inst;

    GameObject bubbleTarget;
    Vector3 bubbleOffset;
    bool bubbleFollowsTarget;
    float bubbleTimeLeft;

    /// <summary>
    /// The tooltips of the scene, or, if it has none, new ones under /UI Root.
    /// </summary>
    public static TooltipManager instance
    {
        get
        {
            if (_inst == null)
            {
                var obj = new GameObject("Tooltips");
                var root = GameObject.Find("/UI Root");
                if (root != null)
                    obj.transform.SetParent(root.transform, false);
                _inst = obj.AddComponent<TooltipManager>();
            }
            return _inst;
        }
    }

    void Awake()
    {
        _inst = this;
        objSpeach.SetActive(false);
        objProgress.SetActive(false);
        objItemDescription.SetActive(false);
    }

    /// <summary>
    /// followTarget: the bubble keeps to the target if the target moves while it is shown;
    /// otherwise it stays where it first appeared.
    /// </summary>
    public void SetSpeachText(GameObject target, string text, float duration, BubbleDir dir, Vector3 offset, bool followTarget = true)
    {
        labelSpeach.text = text;
        ShowBubble(objSpeach, target, offset, duration, followTarget);
    }

    public void SetProgressText(GameObject target, string text, int exp, Vector3 offset, int gold)
    {
        labelProgress.text = text;
        labelProgressExp.text = exp.ToString();
        labelProgressGold.text = gold.ToString();
        ShowBubble(objProgress, target, offset, progressDuration, true);
    }

    /// <summary>
    /// Shows the title and description of the item at localPosition (in this object's space).
    /// </summary>
    public void ShowItemDescription(int itemId, Vector3 localPosition)
    {
        ItemData item;
        if (!Config.Inst.Items.TryGetValue(itemId, out item))
            return;
        labelItemTitle.text = item.title;
        labelItemDescription.text = item.description;
        objItemDescription.transform.localPosition = localPosition;
        objItemDescription.SetActive(true);
    }

    void ShowBubble(GameObject bubble, GameObject target, Vector3 offset, float duration, bool followTarget)
    {
        // One bubble at a time.
        objSpeach.SetActive(bubble == objSpeach);
        objProgress.SetActive(bubble == objProgress);
        bubbleTarget = target;
        bubbleOffset = offset;
        bubbleFollowsTarget = followTarget;
        bubbleTimeLeft = duration;
        PlaceBubble(bubble);
    }

    void PlaceBubble(GameObject bubble)
    {
        var position = transform.InverseTransformPoint(bubbleTarget.transform.position) + bubbleOffset;
        var maxX = GalvaroComonTool.screenWidth / 2f - bubbleHalfWidth;
        position.x = Mathf.Clamp(position.x, -maxX, maxX);
        bubble.transform.localPosition = position;
    }

    void Update()
    {
        if (objItemDescription.activeSelf && objPressDescription == null)
            objItemDescription.SetActive(false);

        var bubble = objSpeach.activeSelf ? objSpeach : objProgress.activeSelf ? objProgress : null;
        if (bubble == null)
            return;
        bubbleTimeLeft -= Time.deltaTime;
        if (bubbleTimeLeft <= 0f || bubbleTarget == null)
        {
            bubble.SetActive(false);
            return;
        }
        if (bubbleFollowsTarget)
            PlaceBubble(bubble);
    }
}
