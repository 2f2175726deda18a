// Stand-in for the UI kit's text: UILabel (a widget holding text and how it is laid out), UIFont
// (a font asset with its atlas, material, size and symbols, or a replacement font), BMSymbol (a
// character sequence shown as an atlas sprite) and BMSymbolVertices (where a printed symbol's quad
// lies among the printed vertices). Text is laid out by NGUIText; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class BMSymbol
{
    public string sequence;
    public UIAtlas atlas;
    public string spriteName;
    public Vector3 positionOffset;
    public Color color = Color.white;
}

/// <summary>A symbol that NGUIText.Print placed: v holds the indices of its quad's four vertices.</summary>
public class BMSymbolVertices
{
    public BMSymbol symbol;
    public int[] v = new int[4];
}

public class UIFont : MonoBehaviour
{
    [SerializeField] private Material mMaterial;
    [SerializeField] private UIAtlas mAtlas;
    [SerializeField] private UIFont mReplacement;
    [SerializeField] private int mDefaultSize = 16;
    [SerializeField] private List<BMSymbol> mSymbols = new List<BMSymbol>();

    /// <summary>Another font that stands in for this one: every call is handed on to it.</summary>
    public UIFont replacement
    {
        get { return mReplacement; }
        set
        {
            UIFont rep = value;
            if (rep == this)
                rep = null;
            if (mReplacement != rep)
            {
                mReplacement = rep;
                MarkAsChanged();
            }
        }
    }

    public UIAtlas atlas
    {
        get { return mReplacement != null ? mReplacement.atlas : mAtlas; }
        set
        {
            if (mReplacement != null)
                mReplacement.atlas = value;
            else if (mAtlas != value)
            {
                mAtlas = value;
                MarkAsChanged();
            }
        }
    }

    public Material material
    {
        get
        {
            if (mReplacement != null)
                return mReplacement.material;
            return mAtlas != null ? mAtlas.spriteMaterial : mMaterial;
        }
        set
        {
            if (mReplacement != null)
                mReplacement.material = value;
            else if (mMaterial != value)
            {
                mMaterial = value;
                MarkAsChanged();
            }
        }
    }

    public int defaultSize
    {
        get { return mReplacement != null ? mReplacement.defaultSize : mDefaultSize; }
    }

    public List<BMSymbol> symbols
    {
        get { return mReplacement != null ? mReplacement.symbols : mSymbols; }
    }

    /// <summary>The symbol whose sequence starts at offset in text, the longest if several do; or null.</summary>
    public BMSymbol MatchSymbol(string text, int offset)
    {
        BMSymbol best = null;
        foreach (BMSymbol symbol in symbols)
        {
            if (string.IsNullOrEmpty(symbol.sequence) || string.CompareOrdinal(text, offset, symbol.sequence, 0, symbol.sequence.Length) != 0)
                continue;
            if (best == null || symbol.sequence.Length > best.sequence.Length)
                best = symbol;
        }
        return best;
    }

    /// <summary>Tells every label using this font (or a font it stands in for) that it changed.</summary>
    public void MarkAsChanged()
    {
        foreach (UILabel label in Object.FindObjectsOfType<UILabel>())
            if (label.bitmapFont != null && (label.bitmapFont == this || label.bitmapFont.replacement == this))
                label.MarkAsChanged();
    }
}

public class UILabel : UIWidget
{
    public enum Overflow
    {
        ShrinkContent,
        ClampContent,
        ResizeFreely,
        ResizeHeight,
    }

    public enum Effect
    {
        None,
        Shadow,
        Outline,
    }

    [SerializeField] private string mText = string.Empty;
    [SerializeField] private UIFont mFont;
    [SerializeField] private int mFontSize = 16;
    [SerializeField] private Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] private NGUIText.Alignment mAlignment = NGUIText.Alignment.Left;
    [SerializeField] private Effect mEffectStyle = Effect.None;
    [SerializeField] private Color mEffectColor = Color.black;
    [SerializeField] private Vector2 mEffectDistance = Vector2.one;
    [SerializeField] private bool mApplyGradient;
    [SerializeField] private Color mGradientTop = Color.white;
    [SerializeField] private Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);
    [SerializeField] private int mSpacingX;
    [SerializeField] private int mSpacingY;

    private string mProcessedText;

    /// <summary>The id of the label preset (of the game's label settings) that ApplyPreset applies.</summary>
    public int presetId = -1;

    /// <summary>When set, the label's box collider follows the label's size.</summary>
    public bool autoResizeBoxCollider;

    public string text
    {
        get { return mText; }
        set
        {
            string t = value ?? string.Empty;
            if (mText != t)
            {
                mText = t;
                mProcessedText = null;
                mChanged = true;
                if (mOverflow == Overflow.ResizeHeight || mOverflow == Overflow.ResizeFreely)
                    ProcessText();
            }
        }
    }

    public UIFont bitmapFont
    {
        get { return mFont; }
        set { if (mFont != value) { mFont = value; Invalidate(); } }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set { if (mFontSize != value) { mFontSize = value; Invalidate(); } }
    }

    /// <summary>The size the font was made at, or the label's size without a font.</summary>
    public int defaultFontSize
    {
        get { return mFont != null ? mFont.defaultSize : mFontSize; }
    }

    public Overflow overflowMethod
    {
        get { return mOverflow; }
        set { if (mOverflow != value) { mOverflow = value; Invalidate(); } }
    }

    public NGUIText.Alignment alignment
    {
        get { return mAlignment; }
        set { if (mAlignment != value) { mAlignment = value; Invalidate(); } }
    }

    public Effect effectStyle
    {
        get { return mEffectStyle; }
        set { if (mEffectStyle != value) { mEffectStyle = value; mChanged = true; } }
    }

    public Color effectColor
    {
        get { return mEffectColor; }
        set { if (mEffectColor != value) { mEffectColor = value; mChanged = true; } }
    }

    public Vector2 effectDistance
    {
        get { return mEffectDistance; }
        set { mEffectDistance = value; mChanged = true; }
    }

    public bool applyGradient
    {
        get { return mApplyGradient; }
        set { if (mApplyGradient != value) { mApplyGradient = value; mChanged = true; } }
    }

    public Color gradientTop
    {
        get { return mGradientTop; }
        set { if (mGradientTop != value) { mGradientTop = value; mChanged = true; } }
    }

    public Color gradientBottom
    {
        get { return mGradientBottom; }
        set { if (mGradientBottom != value) { mGradientBottom = value; mChanged = true; } }
    }

    public override Material material
    {
        get { return mFont != null ? mFont.material : base.material; }
        set { base.material = value; }
    }

    /// <summary>The text as wrapped into the label's rectangle.</summary>
    public string processedText
    {
        get
        {
            if (mProcessedText == null)
                ProcessText();
            return mProcessedText;
        }
    }

    /// <summary>
    /// Wraps the text into the label's rectangle; with ResizeHeight the label then takes the height
    /// of its lines, and with ResizeFreely also the width of its longest line.
    /// </summary>
    public void ProcessText()
    {
        bool freeWidth = mOverflow == Overflow.ResizeFreely;
        bool freeHeight = freeWidth || mOverflow == Overflow.ResizeHeight;
        UpdateNGUIText(mFontSize, freeWidth ? 1000000 : width, freeHeight ? 1000000 : height);
        string wrapped;
        NGUIText.WrapText(mText, out wrapped, false, null);
        mProcessedText = wrapped;
        Vector2 size = NGUIText.CalculatePrintedSize(wrapped);
        if (freeWidth)
            width = Mathf.Max(Mathf.CeilToInt(size.x), 2);
        if (freeHeight)
            height = Mathf.Max(Mathf.CeilToInt(size.y), 2);
        if (autoResizeBoxCollider)
            ResizeCollider();
        mChanged = true;
    }

    /// <summary>Hands the label's font and layout settings to NGUIText, for a rectangle of the given size.</summary>
    public void UpdateNGUIText(int size, int lineWidth, int lineHeight)
    {
        NGUIText.bitmapFont = mFont;
        NGUIText.fontSize = size;
        NGUIText.rectWidth = lineWidth;
        NGUIText.rectHeight = lineHeight;
        NGUIText.alignment = mAlignment;
        NGUIText.spacingX = mSpacingX;
        NGUIText.spacingY = mSpacingY;
        NGUIText.tint = color;
    }

    /// <summary>Moves printed vertices from start on so that the text sits in the label at its pivot.</summary>
    public void ApplyOffset(BetterList<Vector3> verts, int start)
    {
        Vector2 offset = pivotOffset;
        float fx = -offset.x * width;
        float fy = (1f - offset.y) * height;
        for (int i = start; i < verts.size; i++)
            verts.buffer[i] = new Vector3(verts.buffer[i].x + fx, verts.buffer[i].y + fy, verts.buffer[i].z);
    }

    private void Invalidate()
    {
        mProcessedText = null;
        mChanged = true;
    }
}
