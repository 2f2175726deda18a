// Stand-in for the UI kit's tweens and timing: IgnoreTimeScale (time that runs while the game is
// paused), UITweener with TweenColor, TweenScale, TweenPosition and TweenLabel (a value from "from" to "to" over
// "duration" after "delay", calling onFinished at the end), SpringPosition (springs an object to a
// position) and EventDelegate (a callback kept in a list).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>A callback kept in a list; a one-shot callback leaves the list once called.</summary>
public class EventDelegate
{
    public delegate void Callback();

    public Callback callback;
    public bool oneShot;

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        return Add(list, callback, false);
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        var del = new EventDelegate { callback = callback, oneShot = oneShot };
        list.Add(del);
        return del;
    }

    /// <summary>Calls every callback of the list in order.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
            return;
        foreach (EventDelegate del in list.ToArray())
        {
            if (del.oneShot)
                list.Remove(del);
            if (del.callback != null)
                del.callback();
        }
    }
}

/// <summary>Counts real time (unaffected by the time scale) between its updates.</summary>
public class IgnoreTimeScale : MonoBehaviour
{
    private float mLastTime;
    private bool mTimeStarted;

    /// <summary>The real time that passed between the last two calls of UpdateRealTimeDelta.</summary>
    public float realTimeDelta { get; private set; }

    protected virtual void OnEnable()
    {
        mTimeStarted = true;
        realTimeDelta = 0f;
        mLastTime = Time.realtimeSinceStartup;
    }

    protected float UpdateRealTimeDelta()
    {
        float now = Time.realtimeSinceStartup;
        if (mTimeStarted)
            realTimeDelta = Mathf.Max(0f, now - mLastTime);
        else
            mTimeStarted = true;
        mLastTime = now;
        return realTimeDelta;
    }
}

public abstract class UITweener : IgnoreTimeScale
{
    public enum Method
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
    }

    public Method method = Method.Linear;
    public float duration = 1f;
    public float delay;

    /// <summary>Called once the tween reached its end.</summary>
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private float mElapsed;

    /// <summary>Sets the tweened value at factor (0 is "from", 1 is "to").</summary>
    protected abstract void OnUpdate(float factor, bool isFinished);

    /// <summary>Starts tween T on go afresh, enabled, for duration seconds.</summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tween = go.GetComponent<T>();
        if (tween == null)
            tween = go.AddComponent<T>();
        tween.duration = duration;
        tween.delay = 0f;
        tween.mElapsed = 0f;
        tween.enabled = true;
        return tween;
    }

    private void Update()
    {
        mElapsed += UpdateRealTimeDelta();
        float t = mElapsed - delay;
        if (t < 0f)
            return;
        float linear = duration > 0f ? Mathf.Clamp01(t / duration) : 1f;
        bool finished = linear >= 1f;
        OnUpdate(Shape(linear), finished);
        if (finished)
        {
            enabled = false;
            EventDelegate.Execute(onFinished);
        }
    }

    private float Shape(float t)
    {
        switch (method)
        {
            case Method.EaseIn:
                return 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - t));
            case Method.EaseOut:
                return Mathf.Sin(0.5f * Mathf.PI * t);
            case Method.EaseInOut:
                return t - Mathf.Sin(t * 2f * Mathf.PI) / (2f * Mathf.PI);
            default:
                return t;
        }
    }
}

/// <summary>
/// Tweens the colour of the object's widget; without one, of the first script on it that has a
/// settable Color "color" (such as a UI form); else of its renderer's material.
/// </summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    public Color value
    {
        get
        {
            UIWidget widget = GetComponent<UIWidget>();
            if (widget != null)
                return widget.color;
            PropertyInfo property;
            MonoBehaviour owner = ColorOwner(out property);
            if (owner != null)
                return (Color)property.GetValue(owner, null);
            Renderer r = GetComponent<Renderer>();
            return r != null && r.material != null ? r.material.color : Color.white;
        }
        set
        {
            UIWidget widget = GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.color = value;
                return;
            }
            PropertyInfo property;
            MonoBehaviour owner = ColorOwner(out property);
            if (owner != null)
            {
                property.SetValue(owner, value, null);
                return;
            }
            Renderer r = GetComponent<Renderer>();
            if (r != null && r.material != null)
                r.material.color = value;
        }
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor tween = Begin<TweenColor>(go, duration);
        tween.from = tween.value;
        tween.to = color;
        if (duration <= 0f)
        {
            tween.value = color;
            tween.enabled = false;
        }
        return tween;
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = isFinished ? to : new Color(
            from.r + (to.r - from.r) * factor, from.g + (to.g - from.g) * factor,
            from.b + (to.b - from.b) * factor, from.a + (to.a - from.a) * factor);
    }

    private MonoBehaviour ColorOwner(out PropertyInfo property)
    {
        foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
        {
            if (mb == this || mb is UITweener)
                continue;
            property = mb.GetType().GetProperty("color", BindingFlags.Instance | BindingFlags.Public);
            if (property != null && property.PropertyType == typeof(Color) && property.CanRead && property.CanWrite)
                return mb;
        }
        property = null;
        return null;
    }
}

/// <summary>Tweens the object's local scale.</summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale tween = Begin<TweenScale>(go, duration);
        tween.from = go.transform.localScale;
        tween.to = scale;
        if (duration <= 0f)
        {
            go.transform.localScale = scale;
            tween.enabled = false;
        }
        return tween;
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localScale = isFinished ? to : Vector3.Lerp(from, to, factor);
    }
}

/// <summary>Tweens the object's local position.</summary>
public class TweenPosition : UITweener
{
    public Vector3 from = Vector3.zero;
    public Vector3 to = Vector3.zero;

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition tween = Begin<TweenPosition>(go, duration);
        tween.from = go.transform.localPosition;
        tween.to = pos;
        if (duration <= 0f)
        {
            go.transform.localPosition = pos;
            tween.enabled = false;
        }
        return tween;
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localPosition = isFinished ? to : Vector3.Lerp(from, to, factor);
    }
}

/// <summary>Counts a label's text from one whole number to another.</summary>
public class TweenLabel : UITweener
{
    public int from;
    public int to;

    public static TweenLabel Begin(UILabel label, float duration, int from, int to)
    {
        TweenLabel tween = Begin<TweenLabel>(label.gameObject, duration);
        tween.from = from;
        tween.to = to;
        label.text = from.ToString();
        return tween;
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        UILabel label = GetComponent<UILabel>();
        if (label != null)
            label.text = (isFinished ? to : Mathf.RoundToInt(from + (to - from) * factor)).ToString();
    }
}

/// <summary>Springs the object's local (or world) position to a target, then disables itself.</summary>
public class SpringPosition : IgnoreTimeScale
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public bool worldSpace;

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPosition sp = go.GetComponent<SpringPosition>();
        if (sp == null)
            sp = go.AddComponent<SpringPosition>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    private void Update()
    {
        float delta = UpdateRealTimeDelta();
        Vector3 current = worldSpace ? transform.position : transform.localPosition;
        Vector3 next = NGUIMath.SpringLerp(current, target, strength, delta);
        if ((next - target).sqrMagnitude < 0.0001f)
        {
            next = target;
            enabled = false;
        }
        if (worldSpace)
            transform.position = next;
        else
            transform.localPosition = next;
    }
}
