// Stand-in for the UI kit's UITexture: a widget showing a whole texture (or the part "uvRect"
// covers). Setting "textureName" loads the texture of that name from the first of the folders
// given to SetTexturePath that holds one.
using UnityEngine;

public class UITexture : UIWidget
{
    private static string[] s_texturePaths = new string[0];

    [SerializeField] private Texture mTexture;
    [SerializeField] private Rect mRect = new Rect(0f, 0f, 1f, 1f);
    private string mTextureName = string.Empty;

    /// <summary>The folders (under the resources) that textureName is looked up in, in order.</summary>
    public static void SetTexturePath(string[] paths)
    {
        s_texturePaths = paths ?? new string[0];
    }

    public override Texture mainTexture
    {
        get { return mTexture != null ? mTexture : base.mainTexture; }
        set
        {
            if (mTexture != value)
            {
                mTexture = value;
                mChanged = true;
            }
        }
    }

    public Rect uvRect
    {
        get { return mRect; }
        set
        {
            if (!mRect.Equals(value))
            {
                mRect = value;
                mChanged = true;
            }
        }
    }

    /// <summary>An empty name clears the texture; an unknown one leaves none.</summary>
    public string textureName
    {
        get { return mTextureName; }
        set
        {
            mTextureName = value ?? string.Empty;
            Texture found = null;
            if (mTextureName.Length > 0)
            {
                foreach (string path in s_texturePaths)
                {
                    found = Resources.Load(path.TrimEnd('/') + "/" + mTextureName, typeof(Texture)) as Texture;
                    if (found != null)
                        break;
                }
            }
            mainTexture = found;
        }
    }
}
