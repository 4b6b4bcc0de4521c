// Replacement for NGUI (the UI widget library): the controls. NGUI's event system sends the touched
// object's behaviours messages (OnPress, OnClick, OnDrag...); here whatever stands in for the touch
// screen sends them (GameObject.SendMessage("OnClick")). UIButton runs its onClick handlers on OnClick
// while it is enabled; UIProgressBar/UISlider and UIInput run onChange when their value changes.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    /// <summary>The button that is running its onClick handlers: a click does not start another click.</summary>
    private static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    [SerializeField] private Color mDefaultColor = Color.white;
    [SerializeField] private Sprite mNormalSprite2D;
    [System.NonSerialized] private bool mInitDone;

    /// <summary>Takes the starting color of the button's widget, as NGUI does on its first use.</summary>
    private void Init()
    {
        if (mInitDone)
            return;
        mInitDone = true;
        var widget = GetComponent<UIWidget>();
        if (widget != null)
            mDefaultColor = widget.color;
    }

    /// <summary>The color of the button's widget when it is neither pressed nor hovered.</summary>
    public Color defaultColor
    {
        get
        {
            Init();
            return mDefaultColor;
        }
        set
        {
            Init();
            mDefaultColor = value;
            var widget = GetComponent<UIWidget>();
            if (widget != null)
                widget.color = value;
        }
    }

    /// <summary>The sprite the button's UI2DSprite shows in its normal state.</summary>
    public Sprite normalSprite2D
    {
        get { return mNormalSprite2D; }
        set
        {
            mNormalSprite2D = value;
            var sprite = GetComponent<UI2DSprite>();
            if (sprite != null)
                sprite.sprite2D = value;
        }
    }

    private bool isEnabled
    {
        get
        {
            var collider = GetComponent<Collider>();
            return enabled && (collider == null || collider.enabled);
        }
    }

    private void OnClick()
    {
        if (current != null || !isEnabled)
            return;
        current = this;
        try
        {
            EventDelegate.Execute(onClick);
        }
        finally
        {
            current = null;
        }
    }
}

public class UIProgressBar : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] private float mValue = 1f;

    /// <summary>From 0 to 1; a change runs onChange.</summary>
    public float value
    {
        get { return mValue; }
        set
        {
            float val = Mathf.Clamp01(value);
            if (mValue == val)
                return;
            mValue = val;
            EventDelegate.Execute(onChange);
        }
    }

    /// <summary>Brings the bar's picture in line with its value; nothing is drawn here.</summary>
    public void ForceUpdate()
    {
    }
}

public class UISlider : UIProgressBar
{
}

public class UIInput : MonoBehaviour
{
    private static UIInput mSelection;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] private string mValue = "";

    /// <summary>The text typed in the field; a change runs onChange.</summary>
    public string value
    {
        get { return mValue; }
        set
        {
            if (value == null)
                value = "";
            if (mValue == value)
                return;
            mValue = value;
            EventDelegate.Execute(onChange);
        }
    }

    /// <summary>Whether the field has the keyboard focus (one field at a time).</summary>
    public bool isSelected
    {
        get { return mSelection == this; }
        set
        {
            if (value)
                mSelection = this;
            else if (mSelection == this)
                mSelection = null;
        }
    }

    /// <summary>NGUI sends it when a touch gives the field the focus (true) and when the focus leaves it (false).</summary>
    private void OnSelect(bool selected)
    {
        isSelected = selected;
    }

    private void OnDisable()
    {
        isSelected = false;
    }
}

public class UIScrollView : MonoBehaviour
{
    public UIProgressBar verticalScrollBar;

    private Vector3 mStartPosition;

    private void Awake()
    {
        mStartPosition = transform.localPosition;
    }

    /// <summary>Scrolls back to the start (the top).</summary>
    public void ResetPosition()
    {
        transform.localPosition = mStartPosition;
        if (verticalScrollBar != null)
            verticalScrollBar.value = 0f;
    }

    /// <summary>Keeps the content inside the view after it changed. The content's extent comes from the
    /// rendered widgets, which are not measured here, so the view stays where it is.</summary>
    public void UpdatePosition()
    {
    }

    /// <summary>Sets the bars from the content's extent, which is not measured here (see UpdatePosition).</summary>
    public void UpdateScrollbars()
    {
    }
}

public class UIDragObject : MonoBehaviour
{
    /// <summary>The transform that the drag moves.</summary>
    public Transform target;
    /// <summary>How far the target keeps sliding after the touch is released.</summary>
    public float momentumAmount = 35f;

    /// <summary>NGUI sends it while a touch that pressed this object moves: the target follows the touch (the
    /// UI is not scaled here, so the touch's pixels are the UI's units).</summary>
    private void OnDrag(Vector2 delta)
    {
        if (enabled && target != null)
            target.position += new Vector3(delta.x, delta.y, 0f);
    }
}

/// <summary>NGUI's event system on a camera that sees the UI.</summary>
public class UICamera : MonoBehaviour
{
    private static readonly List<UICamera> list = new List<UICamera>();

    /// <summary>The layers whose colliders take touches.</summary>
    public LayerMask eventReceiverMask = -1;

    private void OnEnable()
    {
        list.Add(this);
    }

    private void OnDisable()
    {
        list.Remove(this);
    }

    /// <summary>Whether a screen point (in pixels) lands on a collider that one of the UI cameras sees.</summary>
    public static bool Raycast(Vector3 inPos)
    {
        foreach (var uiCamera in list)
        {
            var cam = uiCamera.GetComponent<Camera>();
            if (cam == null || !cam.enabled)
                continue;
            var ray = cam.ScreenPointToRay(inPos);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, cam.farClipPlane - cam.nearClipPlane, uiCamera.eventReceiverMask))
                return true;
        }
        return false;
    }
}
