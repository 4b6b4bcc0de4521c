// Replacement for NGUI (the UI widget library): the widgets. UIRect is what has an alpha (a widget or a
// panel); UIWidget holds color, size and depth; UILabel its text and font size; UI2DSprite its sprite,
// fill and shader; UIPanel the alpha of everything under it. Nothing is drawn: the values are kept for
// the code that reads them back, and a change of size is reported through onChange.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    /// <summary>Called when the widget's size changes.</summary>
    public delegate void OnDimensionsChanged();

    /// <summary>Called with the material of the draw call that renders the widget.</summary>
    public delegate void OnRenderCallback(Material mat);

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;

    [NonSerialized] public OnDimensionsChanged onChange;
    /// <summary>Nothing is rendered here, so this is never called.</summary>
    [NonSerialized] public OnRenderCallback onRender;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public int width
    {
        get { return mWidth; }
        set { SetSize(value, mHeight); }
    }

    public int height
    {
        get { return mHeight; }
        set { SetSize(mWidth, value); }
    }

    /// <summary>Width and height in the widget's own space.</summary>
    public Vector2 localSize
    {
        get { return new Vector2(mWidth, mHeight); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    private void SetSize(int w, int h)
    {
        // A widget is never smaller than 2 x 2.
        w = Math.Max(w, 2);
        h = Math.Max(h, 2);
        if (w == mWidth && h == mHeight)
            return;
        mWidth = w;
        mHeight = h;
        if (onChange != null)
            onChange();
    }
}

public class UILabel : UIWidget
{
    [SerializeField] private string mText = "";
    [SerializeField] private int mFontSize = 16;

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set { mFontSize = Mathf.Clamp(value, 0, 256); }
    }

    /// <summary>Hands the label's settings to the text layout before its size is read. There are no font
    /// metrics here, so the label keeps the size it has.</summary>
    public void UpdateNGUIText()
    {
    }
}

public class UI2DSprite : UIWidget
{
    [SerializeField] private Sprite mSprite;
    [SerializeField] private Shader mShader;
    [SerializeField] private float mFillAmount = 1f;

    public Sprite sprite2D
    {
        get { return mSprite; }
        set { mSprite = value; }
    }

    public Shader shader
    {
        get { return mShader; }
        set { mShader = value; }
    }

    /// <summary>How much of the sprite is shown, from 0 to 1.</summary>
    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); }
    }
}

public class UIPanel : UIRect
{
    [SerializeField] private float mAlpha = 1f;

    /// <summary>The alpha that drawing gives everything under the panel.</summary>
    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }
}
