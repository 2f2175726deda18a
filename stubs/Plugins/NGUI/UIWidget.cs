// Stand-in for the UI kit's widget (UIWidget), its draw call (UIDrawCall) and the anchor that ties
// a widget's edge to another object. A widget keeps its colour, saturation, size, depth, pivot and
// anchors and reports its corners; nothing is drawn, so no draw call ever holds it and it builds no
// geometry of its own.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    /// <summary>
    /// Ties one edge of the widget to the object "target", offset by "absolute" pixels. On a target
    /// that is a widget, "relative" says where along the target the edge goes (0 its left or bottom
    /// edge, 1 its right or top edge); any other target is taken at its position.
    /// </summary>
    public class AnchorPoint
    {
        public Transform target;
        public float relative = 0.5f;
        public int absolute;
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint();

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;
    [SerializeField] protected float mSaturate = 1f;
    [SerializeField] protected Material mMat;

    /// <summary>Set when a property that shapes the widget changed since it was last built.</summary>
    protected bool mChanged = true;

    private bool mIgnoreBounding;
    private UIPanel mPanel;

    /// <summary>The form (a script of the game) that holds this widget.</summary>
    public MonoBehaviour form;

    public Transform cachedTransform
    {
        get { return transform; }
    }

    public Color color
    {
        get { return mColor; }
        set
        {
            if (mColor != value)
            {
                mColor = value;
                mChanged = true;
            }
        }
    }

    public float alpha
    {
        get { return mColor.a; }
        set { color = new Color(mColor.r, mColor.g, mColor.b, value); }
    }

    /// <summary>1 for full colour, 0 for grey.</summary>
    public float saturate
    {
        get { return mSaturate; }
        set
        {
            if (mSaturate != value)
            {
                mSaturate = value;
                mChanged = true;
            }
        }
    }

    /// <summary>The colour the widget would be drawn with.</summary>
    public Color finalColor
    {
        get { return mColor; }
    }

    public float finalSaturation
    {
        get { return mSaturate; }
    }

    public virtual int width
    {
        get { return mWidth; }
        set
        {
            if (mWidth != value)
            {
                mWidth = value;
                mChanged = true;
            }
        }
    }

    public virtual int height
    {
        get { return mHeight; }
        set
        {
            if (mHeight != value)
            {
                mHeight = value;
                mChanged = true;
            }
        }
    }

    public int depth
    {
        get { return mDepth; }
        set
        {
            if (mDepth != value)
            {
                mDepth = value;
                mChanged = true;
            }
        }
    }

    public Pivot pivot
    {
        get { return mPivot; }
        set
        {
            if (mPivot != value)
            {
                mPivot = value;
                mChanged = true;
            }
        }
    }

    public Vector2 localSize
    {
        get { return new Vector2(mWidth, mHeight); }
    }

    /// <summary>Where the pivot lies on the widget, from (0, 0) at the bottom left to (1, 1) at the top right.</summary>
    public Vector2 pivotOffset
    {
        get
        {
            int column = (int)mPivot % 3;
            int row = (int)mPivot / 3;
            return new Vector2(column * 0.5f, 1f - row * 0.5f);
        }
    }

    /// <summary>The widget's rectangle in its own space: left, bottom, right, top.</summary>
    public virtual Vector4 drawingDimensions
    {
        get
        {
            Vector2 offset = pivotOffset;
            float left = -offset.x * mWidth;
            float bottom = -offset.y * mHeight;
            return new Vector4(left, bottom, left + mWidth, bottom + mHeight);
        }
    }

    /// <summary>The widget's border sizes: left, bottom, right, top; none for a plain widget.</summary>
    public virtual Vector4 border
    {
        get { return new Vector4(0f, 0f, 0f, 0f); }
    }

    public virtual Material material
    {
        get { return mMat; }
        set
        {
            if (mMat != value)
            {
                mMat = value;
                mChanged = true;
            }
        }
    }

    public virtual Texture mainTexture
    {
        get { return material != null ? material.mainTexture : null; }
        set
        {
            if (material != null)
            {
                material.mainTexture = value;
                mChanged = true;
            }
        }
    }

    public UIPanel panel
    {
        get
        {
            if (mPanel == null)
                CreatePanel();
            return mPanel;
        }
    }

    /// <summary>The draw call that holds this widget: none, as nothing is drawn.</summary>
    public UIDrawCall drawCall { get; private set; }

    /// <summary>True for a widget that takes a draw call of its own without geometry.</summary>
    public virtual bool emptyDrawcall
    {
        get { return false; }
    }

    public virtual bool isVisible
    {
        get { return enabled && mColor.a > 0.001f; }
    }

    /// <summary>True when the widget built geometry; nothing is built here.</summary>
    public virtual bool hasVertices
    {
        get { return false; }
    }

    /// <summary>Left out of the bounds that NGUIMath computes.</summary>
    public virtual bool ignoreBounding
    {
        get { return mIgnoreBounding; }
        set { mIgnoreBounding = value; }
    }

    /// <summary>Whether the widget sets its scale to one when it starts.</summary>
    protected virtual bool scaleToVector3One
    {
        get { return true; }
    }

    public void MarkAsChanged()
    {
        mChanged = true;
    }

    /// <summary>Finds the panel above the widget and joins it.</summary>
    public void CreatePanel()
    {
        UIPanel found = NGUITools.FindInParents<UIPanel>(gameObject);
        if (found == mPanel)
            return;
        if (mPanel != null)
            mPanel.widgets.Remove(this);
        mPanel = found;
        if (mPanel != null)
            mPanel.widgets.Add(this);
        mChanged = true;
    }

    /// <summary>Called after the widget moved to another parent: it joins the panel above it now.</summary>
    public void ParentHasChanged()
    {
        CreatePanel();
    }

    /// <summary>Sizes the widget's box collider to the widget.</summary>
    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null)
            return;
        Vector4 d = drawingDimensions;
        box.center = new Vector3((d.x + d.z) * 0.5f, (d.y + d.w) * 0.5f, box.center.z);
        box.size = new Vector3(d.z - d.x, d.w - d.y, box.size.z);
    }

    /// <summary>Moves the edges that have an anchor target onto that target's position, plus the offset.</summary>
    public void UpdateAnchors()
    {
        Vector4 d = drawingDimensions;
        float left = d.x, bottom = d.y, right = d.z, top = d.w;
        Transform parent = transform.parent;
        if (leftAnchor.target != null)
            left = AnchorOf(leftAnchor, parent, true).x + leftAnchor.absolute;
        if (rightAnchor.target != null)
            right = AnchorOf(rightAnchor, parent, true).x + rightAnchor.absolute;
        if (bottomAnchor.target != null)
            bottom = AnchorOf(bottomAnchor, parent, false).y + bottomAnchor.absolute;
        if (topAnchor.target != null)
            top = AnchorOf(topAnchor, parent, false).y + topAnchor.absolute;
        if (leftAnchor.target == null && rightAnchor.target == null && bottomAnchor.target == null && topAnchor.target == null)
            return;
        Vector3 position = transform.localPosition;
        if (leftAnchor.target == null)
            left += position.x;
        if (rightAnchor.target == null)
            right += position.x;
        if (bottomAnchor.target == null)
            bottom += position.y;
        if (topAnchor.target == null)
            top += position.y;
        Vector2 offset = pivotOffset;
        width = Mathf.RoundToInt(right - left);
        height = Mathf.RoundToInt(top - bottom);
        transform.localPosition = new Vector3(left + offset.x * (right - left), bottom + offset.y * (top - bottom), position.z);
    }

    /// <summary>Takes the anchors' targets afresh and applies them.</summary>
    public void ResetAnchors()
    {
        UpdateAnchors();
    }

    /// <summary>Rounds the widget's position to whole pixels.</summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(System.MathF.Round(p.x), System.MathF.Round(p.y), System.MathF.Round(p.z));
    }

    /// <summary>Adds the widget's geometry to the buffers: a plain widget has none.</summary>
    public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Vector2> uvs2, BetterList<Color32> cols)
    {
    }

    private static Vector3 LocalOf(Transform target, Transform space)
    {
        return space != null ? space.InverseTransformPoint(target.position) : target.position;
    }

    /// <summary>The point of the anchor's target that an edge goes to, in the space "space".</summary>
    private static Vector3 AnchorOf(AnchorPoint anchor, Transform space, bool horizontal)
    {
        UIWidget widget = anchor.target.GetComponent<UIWidget>();
        if (widget == null)
            return LocalOf(anchor.target, space);
        Vector4 d = widget.drawingDimensions;
        Vector3 local = horizontal
            ? new Vector3(d.x + (d.z - d.x) * anchor.relative, (d.y + d.w) * 0.5f, 0f)
            : new Vector3((d.x + d.z) * 0.5f, d.y + (d.w - d.y) * anchor.relative, 0f);
        Vector3 world = anchor.target.TransformPoint(local);
        return space != null ? space.InverseTransformPoint(world) : world;
    }

    protected virtual void OnInit()
    {
        CreatePanel();
    }

    protected virtual void OnStart()
    {
        if (scaleToVector3One)
            transform.localScale = Vector3.one;
    }

    protected virtual void OnUpdate()
    {
        if (mPanel == null)
            CreatePanel();
    }

    protected virtual void OnDisable()
    {
        if (mPanel != null)
        {
            mPanel.widgets.Remove(this);
            mPanel = null;
        }
    }

    protected void OnEnable()
    {
        OnInit();
    }

    protected void Start()
    {
        OnStart();
    }

    protected void Update()
    {
        OnUpdate();
    }
}

/// <summary>A batch of widgets drawn together; as nothing is drawn, none is made.</summary>
public class UIDrawCall : MonoBehaviour
{
    public int renderQueue;

    public Material dynamicMaterial;
}
