// Stand-in for the UI kit's panels and layout: UIPanel (a clipped area that gathers widgets),
// UIRoot (the scale of the whole UI), UIStretch and UIAnchor (fit or place an object to a target),
// UIScrollView, UIDragScrollView and SpringPanel (scroll a panel's content), UITable and
// UIWidgetContainer (lay children out), UIProgressBar and UITextList.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    /// <summary>Every enabled panel.</summary>
    public static List<UIPanel> list = new List<UIPanel>();

    /// <summary>Orders panels by the depth of their form, then their own depth.</summary>
    public static int CompareFunc(UIPanel a, UIPanel b)
    {
        if (a == b)
            return 0;
        if (a.formDepth != b.formDepth)
            return a.formDepth.CompareTo(b.formDepth);
        if (a.depth != b.depth)
            return a.depth.CompareTo(b.depth);
        return a.GetInstanceID().CompareTo(b.GetInstanceID());
    }

    [SerializeField] private int mDepth;
    [SerializeField] private Vector4 mClipRange = new Vector4(0f, 0f, 0f, 0f);
    [SerializeField] private Vector2 mClipOffset = Vector2.zero;

    /// <summary>The widgets that joined this panel.</summary>
    public readonly List<UIWidget> widgets = new List<UIWidget>();

    /// <summary>The form (a script of the game) that holds this panel, and that form's depth.</summary>
    public MonoBehaviour form;
    public int formDepth;

    /// <summary>Set when the panel's widgets never move, so their positions need not be checked.</summary>
    public bool widgetsAreStatic;

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public Transform cachedTransform
    {
        get { return transform; }
    }

    public GameObject cachedGameObject
    {
        get { return gameObject; }
    }

    /// <summary>How far the content has scrolled: the clipped area moves by it.</summary>
    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }

    /// <summary>The clipped area with the scroll offset; without clipping, the whole screen.</summary>
    public Vector4 finalClipRegion
    {
        get
        {
            if (mClipRange.z <= 0f || mClipRange.w <= 0f)
            {
                UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
                float adjustment = root != null ? root.pixelSizeAdjustment : 1f;
                return new Vector4(mClipOffset.x, mClipOffset.y, Screen.width * adjustment, Screen.height * adjustment);
            }
            return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
        }
    }

    /// <summary>The corners of the clipped area in world space: bottom left, top left, top right, bottom right.</summary>
    public Vector3[] worldCorners
    {
        get
        {
            Vector4 r = finalClipRegion;
            float x0 = r.x - r.z * 0.5f, y0 = r.y - r.w * 0.5f, x1 = r.x + r.z * 0.5f, y1 = r.y + r.w * 0.5f;
            Transform t = transform;
            return new[]
            {
                t.TransformPoint(x0, y0, 0f), t.TransformPoint(x0, y1, 0f),
                t.TransformPoint(x1, y1, 0f), t.TransformPoint(x1, y0, 0f),
            };
        }
    }

    /// <summary>The draw call that holds the widget, when it is one of this panel's: none, as nothing is drawn.</summary>
    public UIDrawCall FindDrawCall(UIWidget widget)
    {
        return widgets.Contains(widget) ? widget.drawCall : null;
    }

    /// <summary>Marks every widget of the panel as changed.</summary>
    public void Refresh()
    {
        foreach (UIWidget widget in widgets.ToArray())
            widget.MarkAsChanged();
    }

    public void UpdateAnchors()
    {
        foreach (UIWidget widget in widgets.ToArray())
            widget.UpdateAnchors();
    }

    /// <summary>How far content with these bounds must move to lie inside the clipped area.</summary>
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        Vector4 r = finalClipRegion;
        float offsetX = ConstrainAxis(min.x, max.x, r.x - r.z * 0.5f, r.x + r.z * 0.5f);
        float offsetY = ConstrainAxis(min.y, max.y, r.y - r.w * 0.5f, r.y + r.w * 0.5f);
        return new Vector3(offsetX, offsetY, 0f);
    }

    /// <summary>Moves target (at once, or with a spring) so that its widgets lie inside the clipped area; false if it was inside.</summary>
    public bool ConstrainTargetToBounds(Transform target, bool immediate)
    {
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, target);
        Vector3 offset = CalculateConstrainOffset(b.min, b.max);
        if (offset.sqrMagnitude == 0f)
            return false;
        if (immediate)
            target.localPosition += offset;
        else
            SpringPosition.Begin(target.gameObject, target.localPosition + offset, 13f);
        return true;
    }

    /// <summary>A span [min, max] inside [areaMin, areaMax], or, when larger, covering it from the start.</summary>
    private static float ConstrainAxis(float min, float max, float areaMin, float areaMax)
    {
        if (max - min > areaMax - areaMin)
        {
            if (min > areaMin)
                return areaMin - min;
            if (max < areaMax)
                return areaMax - max;
            return 0f;
        }
        if (min < areaMin)
            return areaMin - min;
        if (max > areaMax)
            return areaMax - max;
        return 0f;
    }

    private void OnEnable()
    {
        list.Add(this);
    }

    private void OnDisable()
    {
        list.Remove(this);
    }
}

public class UIRoot : MonoBehaviour
{
    public enum Scaling
    {
        PixelPerfect,
        FixedSize,
    }

    /// <summary>Every enabled root.</summary>
    public static List<UIRoot> list = new List<UIRoot>();

    public Scaling scalingStyle = Scaling.PixelPerfect;

    /// <summary>The UI's height in its own pixels when the scaling is FixedSize.</summary>
    public int manualHeight = 720;

    /// <summary>The height of the UI in its own pixels: the screen's, or manualHeight.</summary>
    public int activeHeight
    {
        get { return scalingStyle == Scaling.FixedSize ? manualHeight : Mathf.Max(2, Screen.height); }
    }

    /// <summary>UI pixels per screen pixel.</summary>
    public float pixelSizeAdjustment
    {
        get { return (float)activeHeight / Mathf.Max(1, Screen.height); }
    }

    private void OnEnable()
    {
        list.Add(this);
    }

    private void OnDisable()
    {
        list.Remove(this);
    }

    /// <summary>Scales the UI so that activeHeight UI pixels span the screen's height of two world units.</summary>
    private void Update()
    {
        float size = 2f / activeHeight;
        transform.localScale = new Vector3(size, size, size);
    }
}

/// <summary>Sizes a widget to a target's size (the screen, or another object's widgets), plus sizeOffset.</summary>
public class UIStretch : MonoBehaviour
{
    public enum Style
    {
        None,
        Horizontal,
        Vertical,
        Both,
    }

    public enum Target
    {
        Screen,
        GameObject,
    }

    public Style style = Style.None;
    public Target targetType = Target.Screen;

    /// <summary>The object whose widgets give the size, when targetType is GameObject.</summary>
    public GameObject container;

    public Vector2 relativeSize = Vector2.one;
    public Vector2 sizeOffset = Vector2.zero;

    public void Update()
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget == null || style == Style.None)
            return;
        Vector2 size;
        if (targetType == Target.GameObject && container != null)
        {
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(container.transform);
            size = new Vector2(b.size.x, b.size.y);
        }
        else
        {
            UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
            float adjustment = root != null ? root.pixelSizeAdjustment : 1f;
            size = new Vector2(Screen.width * adjustment, Screen.height * adjustment);
        }
        if (style == Style.Horizontal || style == Style.Both)
            widget.width = Mathf.RoundToInt(size.x * relativeSize.x + sizeOffset.x);
        if (style == Style.Vertical || style == Style.Both)
            widget.height = Mathf.RoundToInt(size.y * relativeSize.y + sizeOffset.y);
    }
}

/// <summary>Places an object at a side or corner of a container's widgets (or of the screen).</summary>
public class UIAnchor : MonoBehaviour
{
    public UIWidget.Pivot side = UIWidget.Pivot.Center;
    public GameObject container;
    public Vector2 relativeOffset = Vector2.zero;
    public Vector2 pixelOffset = Vector2.zero;

    public void Update()
    {
        Vector3 min, max;
        Transform parent = transform.parent;
        if (container != null)
        {
            Bounds b = NGUIMath.CalculateAbsoluteWidgetBounds(container.transform);
            min = b.min;
            max = b.max;
        }
        else
        {
            UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
            float adjustment = root != null ? root.pixelSizeAdjustment : 1f;
            float w = Screen.width * adjustment * 0.5f, h = Screen.height * adjustment * 0.5f;
            Transform space = root != null ? root.transform : parent;
            min = space != null ? space.TransformPoint(-w, -h, 0f) : new Vector3(-w, -h, 0f);
            max = space != null ? space.TransformPoint(w, h, 0f) : new Vector3(w, h, 0f);
        }
        int column = (int)side % 3;
        int row = (int)side / 3;
        var point = new Vector3(
            Mathf.Lerp(min.x, max.x, column * 0.5f + relativeOffset.x),
            Mathf.Lerp(max.y, min.y, row * 0.5f - relativeOffset.y),
            transform.position.z);
        Vector3 local = parent != null ? parent.InverseTransformPoint(point) : point;
        transform.localPosition = new Vector3(System.MathF.Round(local.x + pixelOffset.x), System.MathF.Round(local.y + pixelOffset.y), transform.localPosition.z);
    }
}

/// <summary>The base of scripts that lay out their children.</summary>
public class UIWidgetContainer : MonoBehaviour
{
}

/// <summary>Lays its active children out in rows of "columns" cells (one row when 0), each cell as large as the largest child.</summary>
public class UITable : UIWidgetContainer
{
    public int columns;
    public Vector2 padding = Vector2.zero;

    /// <summary>When set, children are laid out in the order of their names.</summary>
    public bool sorted;

    private bool mReposition;

    public bool repositionNow
    {
        set
        {
            if (value)
            {
                mReposition = true;
                enabled = true;
            }
        }
    }

    public void Reposition()
    {
        mReposition = false;
        var children = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeSelf)
                children.Add(child);
        }
        if (sorted)
            children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        var bounds = new List<Bounds>();
        float cellWidth = 0f, cellHeight = 0f;
        foreach (Transform child in children)
        {
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(child);
            bounds.Add(b);
            cellWidth = Mathf.Max(cellWidth, b.size.x);
            cellHeight = Mathf.Max(cellHeight, b.size.y);
        }
        for (int i = 0; i < children.Count; i++)
        {
            int x = columns > 0 ? i % columns : i;
            int y = columns > 0 ? i / columns : 0;
            Bounds b = bounds[i];
            Vector3 p = children[i].localPosition;
            p.x = padding.x + x * (cellWidth + padding.x * 2f) - b.min.x;
            p.y = -(padding.y + y * (cellHeight + padding.y * 2f)) - b.max.y;
            children[i].localPosition = p;
        }
    }

    private void LateUpdate()
    {
        if (mReposition)
            Reposition();
    }
}

/// <summary>A bar whose value runs from 0 to 1; its foreground widget takes that part of the bar's width.</summary>
public class UIProgressBar : UIWidgetContainer
{
    public UIWidget foregroundWidget;
    [SerializeField] private int mFullWidth;
    [SerializeField] private float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            mValue = Mathf.Clamp01(value);
            if (foregroundWidget != null)
            {
                if (mFullWidth == 0)
                    mFullWidth = foregroundWidget.width;
                foregroundWidget.width = Mathf.RoundToInt(mFullWidth * mValue);
            }
        }
    }
}

/// <summary>A list of text lines shown in a label; the game's log window is one.</summary>
public class UITextList : MonoBehaviour
{
}

/// <summary>Scrolls the content of a panel: the content's transform moves and the panel's clipping follows it. The panel is the one on its object.</summary>
[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
        Unrestricted,
    }

    public delegate void OnDragFinished();

    public Movement movement = Movement.Horizontal;

    /// <summary>How much of a drag carries on as momentum.</summary>
    public float momentumAmount = 35f;

    public bool restrictWithinPanel = true;

    /// <summary>Where ResetPosition puts the content: 0 is the top (or left) end, 1 the other.</summary>
    public Vector2 relativePositionOnReset = Vector2.zero;

    public Vector3 currentMomentum = Vector3.zero;

    public OnDragFinished onDragFinished;

    /// <summary>Told of every move of the content.</summary>
    public Action<Vector2> onMovedBy;

    private UIPanel mPanel;
    private bool mPressed;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null)
                mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    /// <summary>The bounds of the content, in the panel's space.</summary>
    public Bounds bounds
    {
        get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); }
    }

    public bool canMoveHorizontally
    {
        get
        {
            return (movement == Movement.Horizontal || movement == Movement.Unrestricted)
                && bounds.size.x > panel.finalClipRegion.z;
        }
    }

    public bool canMoveVertically
    {
        get
        {
            return (movement == Movement.Vertical || movement == Movement.Unrestricted)
                && bounds.size.y > panel.finalClipRegion.w;
        }
    }

    /// <summary>Takes the size of the content afresh and keeps it within the panel.</summary>
    public void RecalculateBounds()
    {
        if (restrictWithinPanel)
            RestrictWithinBounds(true);
    }

    public void ResetPosition()
    {
        currentMomentum = Vector3.zero;
        SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y);
    }

    /// <summary>Scrolls vertically to the fraction y (0 shows the top of the content, 1 the bottom).</summary>
    public void SetDragAmountY(float y, bool updateScrollbars)
    {
        Vector4 clip = panel.finalClipRegion;
        Bounds b = bounds;
        float range = Mathf.Max(0f, b.size.y - clip.w);
        float top = b.max.y;
        float targetTop = clip.y + clip.w * 0.5f + range * Mathf.Clamp01(y);
        MoveRelative(new Vector3(0f, targetTop - top, 0f));
    }

    /// <summary>Scrolls to the fractions x (0 the left end) and y (0 the top end).</summary>
    public void SetDragAmount(float x, float y)
    {
        Vector4 clip = panel.finalClipRegion;
        Bounds b = bounds;
        float rangeX = Mathf.Max(0f, b.size.x - clip.z);
        float targetLeft = clip.x - clip.z * 0.5f - rangeX * Mathf.Clamp01(x);
        float dx = canMoveHorizontally ? targetLeft - b.min.x : 0f;
        MoveRelative(new Vector3(dx, 0f, 0f));
        if (canMoveVertically)
            SetDragAmountY(y, false);
    }

    /// <summary>Moves the content back inside the panel, at once or with a spring; false when it was inside.</summary>
    public bool RestrictWithinBounds(bool instant)
    {
        Bounds b = bounds;
        Vector3 offset = panel.CalculateConstrainOffset(b.min, b.max);
        if (!canMoveHorizontally)
            offset.x = 0f;
        if (!canMoveVertically)
            offset.y = 0f;
        if (offset.sqrMagnitude < 0.01f)
            return false;
        if (instant)
        {
            MoveRelative(offset);
            currentMomentum = Vector3.zero;
        }
        else
        {
            SpringPanel.Begin(gameObject, transform.localPosition + offset, 13f);
        }
        return true;
    }

    /// <summary>Moves the content by offset: the panel's clipped area moves the other way, so it stays in place.</summary>
    public void MoveRelative(Vector3 offset)
    {
        transform.localPosition += offset;
        panel.clipOffset = new Vector2(panel.clipOffset.x - offset.x, panel.clipOffset.y - offset.y);
        if (onMovedBy != null)
            onMovedBy(new Vector2(offset.x, offset.y));
    }

    /// <summary>A press (true) or release (false) on the content; a release ends the drag.</summary>
    public void Press(bool pressed)
    {
        mPressed = pressed;
        if (pressed)
        {
            currentMomentum = Vector3.zero;
            return;
        }
        if (restrictWithinPanel)
            RestrictWithinBounds(false);
        if (onDragFinished != null)
            onDragFinished();
    }

    private void LateUpdate()
    {
        if (mPressed || currentMomentum.sqrMagnitude < 0.0001f)
            return;
        Vector3 offset = NGUIMath.SpringDampen(ref currentMomentum, 9f, Time.unscaledDeltaTime);
        MoveRelative(offset);
        if (restrictWithinPanel && currentMomentum.sqrMagnitude < 0.0001f)
            RestrictWithinBounds(false);
    }
}

/// <summary>Passes presses on its object to the scroll view above it.</summary>
public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView draggablePanel;

    public void FindScrollView()
    {
        draggablePanel = NGUITools.FindInParents<UIScrollView>(gameObject);
    }

    private void Start()
    {
        if (draggablePanel == null)
            FindScrollView();
    }

    private void OnPress(bool pressed)
    {
        if (enabled && draggablePanel != null)
            draggablePanel.Press(pressed);
    }
}

/// <summary>Springs a scroll view's content to a target position.</summary>
public class SpringPanel : MonoBehaviour
{
    public Vector3 target;
    public float strength = 10f;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null)
            sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    private void Update()
    {
        Vector3 before = transform.localPosition;
        Vector3 after = NGUIMath.SpringLerp(before, target, strength, Time.unscaledDeltaTime);
        if ((after - target).sqrMagnitude < 0.01f)
        {
            after = target;
            enabled = false;
        }
        UIScrollView scrollView = GetComponent<UIScrollView>();
        if (scrollView != null)
        {
            scrollView.MoveRelative(after - before);
        }
        else
        {
            transform.localPosition = after;
        }
    }
}
