// Stand-in for the UI kit's helpers: NGUITools (adding children and widgets, finding parents and
// cameras, colour codes) and NGUIMath (widget bounds, texture coordinates, springs).
using UnityEngine;

public static class NGUITools
{
    public static GameObject AddChild(GameObject parent)
    {
        var go = new GameObject("GameObject");
        if (parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    /// <summary>A new child object holding a new T, named after T.</summary>
    public static T AddChild<T>(GameObject parent) where T : Component
    {
        GameObject go = AddChild(parent);
        go.name = typeof(T).Name;
        return go.AddComponent<T>();
    }

    /// <summary>A new widget T on a child of go, in front of the widgets already under go.</summary>
    public static T AddWidget<T>(GameObject go) where T : UIWidget
    {
        int depth = CalculateNextDepth(go);
        T widget = AddChild<T>(go);
        widget.width = 100;
        widget.height = 100;
        widget.depth = depth;
        return widget;
    }

    public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName)
    {
        UISprite sprite = AddWidget<UISprite>(go);
        sprite.name = sprite.name + " " + spriteName;
        sprite.atlas = atlas;
        sprite.spriteName = spriteName;
        return sprite;
    }

    /// <summary>A box collider on go (its own, or a new one) that covers go's widgets.</summary>
    public static BoxCollider AddWidgetCollider(GameObject go)
    {
        BoxCollider box = go.GetComponent<BoxCollider>();
        if (box == null)
            box = go.AddComponent<BoxCollider>();
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform, go.transform);
        box.center = b.center;
        box.size = new Vector3(b.size.x, b.size.y, 0f);
        return box;
    }

    /// <summary>One more than the highest depth of the widgets under go.</summary>
    public static int CalculateNextDepth(GameObject go)
    {
        int depth = -1;
        foreach (UIWidget widget in go.GetComponentsInChildren<UIWidget>())
            depth = Mathf.Max(depth, widget.depth);
        return depth + 1;
    }

    /// <summary>The first T on go or on one of its parents, or null.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null)
            return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T found = t.GetComponent<T>();
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>The first enabled camera that draws the layer, or null.</summary>
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (Camera cam in Camera.allCameras)
            if (cam != null && (cam.cullingMask & mask) != 0)
                return cam;
        return null;
    }

    public static bool GetActive(GameObject go)
    {
        return go != null && go.activeInHierarchy;
    }

    /// <summary>"RRGGBB" in hex, as colour codes in text take it.</summary>
    public static string EncodeColor(Color c)
    {
        return NGUIText.EncodeColor(c);
    }
}

public static class NGUIMath
{
    /// <summary>The bounds of the widgets under child (itself included), in the space of root.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
    {
        UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
        bool found = false;
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;
        foreach (UIWidget widget in widgets)
        {
            if (widget.ignoreBounding || !widget.enabled)
                continue;
            Vector4 d = widget.drawingDimensions;
            Transform t = widget.cachedTransform;
            Vector3[] corners =
            {
                t.TransformPoint(new Vector3(d.x, d.y, 0f)),
                t.TransformPoint(new Vector3(d.x, d.w, 0f)),
                t.TransformPoint(new Vector3(d.z, d.w, 0f)),
                t.TransformPoint(new Vector3(d.z, d.y, 0f)),
            };
            foreach (Vector3 corner in corners)
            {
                Vector3 p = root.InverseTransformPoint(corner);
                if (!found)
                {
                    min = p;
                    max = p;
                    found = true;
                }
                else
                {
                    min = new Vector3(System.MathF.Min(min.x, p.x), System.MathF.Min(min.y, p.y), System.MathF.Min(min.z, p.z));
                    max = new Vector3(System.MathF.Max(max.x, p.x), System.MathF.Max(max.y, p.y), System.MathF.Max(max.z, p.z));
                }
            }
        }
        if (!found)
            return new Bounds(Vector3.zero, Vector3.zero);
        var b = new Bounds(min, Vector3.zero);
        b.Encapsulate(max);
        return b;
    }

    /// <summary>The bounds of the widgets under t, in t's own space.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform t)
    {
        return CalculateRelativeWidgetBounds(t, t);
    }

    /// <summary>The bounds of the widgets under t, in world space.</summary>
    public static Bounds CalculateAbsoluteWidgetBounds(Transform t)
    {
        Bounds local = CalculateRelativeWidgetBounds(t, t);
        var b = new Bounds(t.TransformPoint(local.min), Vector3.zero);
        b.Encapsulate(t.TransformPoint(local.max));
        return b;
    }

    /// <summary>A rectangle in texture pixels as fractions of the texture, with y counted from the bottom.</summary>
    public static Rect ConvertToTexCoords(Rect rect, int width, int height)
    {
        if (width == 0 || height == 0)
            return rect;
        float xMin = rect.xMin / width;
        float xMax = rect.xMax / width;
        float yMin = 1f - rect.yMax / height;
        float yMax = 1f - rect.yMin / height;
        return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
    }

    /// <summary>The part of the way that a spring of that strength covers in deltaTime.</summary>
    private static float SpringFactor(float strength, float deltaTime)
    {
        return 1f - System.MathF.Exp(-strength * deltaTime);
    }

    public static float SpringLerp(float from, float to, float strength, float deltaTime)
    {
        return Mathf.Lerp(from, to, SpringFactor(strength, deltaTime));
    }

    public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
    {
        return Vector3.Lerp(from, to, SpringFactor(strength, deltaTime));
    }

    /// <summary>As SpringLerp, for angles in degrees, turning the short way round.</summary>
    public static float SpringLerpAngle(float from, float to, float strength, float deltaTime)
    {
        float delta = Mathf.DeltaAngle(from, to);
        return from + delta * SpringFactor(strength, deltaTime);
    }

    /// <summary>Slows velocity down by the spring's strength and returns the distance it carries over deltaTime.</summary>
    public static Vector3 SpringDampen(ref Vector3 velocity, float strength, float deltaTime)
    {
        float keep = System.MathF.Exp(-strength * deltaTime);
        Vector3 offset = velocity * ((1f - keep) / Mathf.Max(strength, 0.0001f));
        velocity *= keep;
        return offset;
    }
}
