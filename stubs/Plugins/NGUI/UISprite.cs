// Stand-in for the UI kit's sprites: UISprite (a widget showing one sprite of an atlas), UIAtlas
// (named sprite rectangles on one texture, with an optional replacement atlas) and UISpriteData
// (one sprite's rectangle and borders, in atlas pixels).
using System.Collections.Generic;
using UnityEngine;

public class UISpriteData
{
    public string name;
    public int x;
    public int y;
    public int width;
    public int height;
    public int borderLeft;
    public int borderRight;
    public int borderTop;
    public int borderBottom;

    public bool hasBorder
    {
        get { return (borderLeft | borderRight | borderTop | borderBottom) != 0; }
    }
}

public class UIAtlas : MonoBehaviour
{
    [SerializeField] private Material mMaterial;
    [SerializeField] private List<UISpriteData> mSprites = new List<UISpriteData>();
    [SerializeField] private float mPixelSize = 1f;
    [SerializeField] private UIAtlas mReplacement;

    /// <summary>Another atlas that stands in for this one: every call is handed on to it.</summary>
    public UIAtlas replacement
    {
        get { return mReplacement; }
        set
        {
            UIAtlas rep = value;
            if (rep == this)
                rep = null;
            if (mReplacement != rep)
            {
                mReplacement = rep;
                MarkAsChanged();
            }
        }
    }

    public Material spriteMaterial
    {
        get { return mReplacement != null ? mReplacement.spriteMaterial : mMaterial; }
        set
        {
            if (mReplacement != null)
                mReplacement.spriteMaterial = value;
            else if (mMaterial != value)
            {
                mMaterial = value;
                MarkAsChanged();
            }
        }
    }

    public float pixelSize
    {
        get { return mReplacement != null ? mReplacement.pixelSize : mPixelSize; }
    }

    public List<UISpriteData> spriteList
    {
        get { return mReplacement != null ? mReplacement.spriteList : mSprites; }
    }

    /// <summary>The sprite of that name, or null.</summary>
    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        foreach (UISpriteData sprite in spriteList)
            if (sprite.name == name)
                return sprite;
        return null;
    }

    /// <summary>Tells every sprite showing this atlas (or an atlas it stands in for) that it changed.</summary>
    public void MarkAsChanged()
    {
        foreach (UISprite sprite in Object.FindObjectsOfType<UISprite>())
            if (sprite.atlas != null && (sprite.atlas == this || sprite.atlas.replacement == this))
                sprite.MarkAsChanged();
    }
}

public class UISprite : UIWidget
{
    [SerializeField] private UIAtlas mAtlas;
    [SerializeField] private string mSpriteName;
    [SerializeField] private bool mFillCenter = true;

    /// <summary>The sprite's data, looked up when first needed after the sprite or atlas changed.</summary>
    protected UISpriteData mSprite;

    /// <summary>The sprite's outer and inner (border-less) rectangles, in texture coordinates once filled.</summary>
    protected Rect mOuterUV = new Rect(0f, 0f, 1f, 1f);
    protected Rect mInnerUV = new Rect(0f, 0f, 1f, 1f);

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set
        {
            if (mAtlas != value)
            {
                mAtlas = value;
                mSprite = null;
                mChanged = true;
            }
        }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set
        {
            if (mSpriteName != value)
            {
                mSpriteName = value;
                mSprite = null;
                mChanged = true;
            }
        }
    }

    public bool fillCenter
    {
        get { return mFillCenter; }
        set
        {
            if (mFillCenter != value)
            {
                mFillCenter = value;
                mChanged = true;
            }
        }
    }

    public override Material material
    {
        get { return mAtlas != null ? mAtlas.spriteMaterial : null; }
        set { base.material = value; }
    }

    public override Vector4 border
    {
        get
        {
            UISpriteData sprite = GetAtlasSprite();
            if (sprite == null)
                return new Vector4(0f, 0f, 0f, 0f);
            return new Vector4(sprite.borderLeft, sprite.borderBottom, sprite.borderRight, sprite.borderTop);
        }
    }

    /// <summary>The data of the sprite this widget shows, or null when the atlas has none of that name.</summary>
    public UISpriteData GetAtlasSprite()
    {
        if (mSprite == null && mAtlas != null)
            mSprite = mAtlas.GetSprite(mSpriteName);
        return mSprite;
    }

    /// <summary>Sizes the widget to its sprite, in atlas pixels times the atlas's pixel size.</summary>
    public override void MakePixelPerfect()
    {
        UISpriteData sprite = GetAtlasSprite();
        if (sprite != null)
        {
            float pixelSize = mAtlas.pixelSize;
            width = Mathf.RoundToInt(sprite.width * pixelSize);
            height = Mathf.RoundToInt(sprite.height * pixelSize);
        }
        base.MakePixelPerfect();
    }

    /// <summary>One quad over the whole widget, showing the sprite's outer rectangle.</summary>
    protected void SimpleFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
        Vector4 d = drawingDimensions;
        verts.Add(new Vector3(d.x, d.y, 0f));
        verts.Add(new Vector3(d.x, d.w, 0f));
        verts.Add(new Vector3(d.z, d.w, 0f));
        verts.Add(new Vector3(d.z, d.y, 0f));
        uvs.Add(new Vector2(mOuterUV.xMin, mOuterUV.yMin));
        uvs.Add(new Vector2(mOuterUV.xMin, mOuterUV.yMax));
        uvs.Add(new Vector2(mOuterUV.xMax, mOuterUV.yMax));
        uvs.Add(new Vector2(mOuterUV.xMax, mOuterUV.yMin));
        Color32 c = finalColor;
        cols.Add(c);
        cols.Add(c);
        cols.Add(c);
        cols.Add(c);
    }
}
