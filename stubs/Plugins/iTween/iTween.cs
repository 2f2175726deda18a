// Stand-in for the iTween plug-in (iTween: Hash, MoveTo, MoveAdd, RotateTo, ScaleTo, ScaleFrom,
// ShakePosition, ValueTo, Stop, Init, PointOnPath, PathLength, PutOnPathLocal, EaseType). Each tween
// is an iTween component on the object it moves: it waits out its delay, then advances with the
// engine's frame time, eased, until it sets the end value and calls its completion callback. A
// callback is a method name (sent as a message to the object named by "...target", else to the
// tweened object) or an Action<object>. Hash keys are read without regard to case.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>The easing curves, in the order of the game's own SharedTypes.EaseType.</summary>
    public enum EaseType
    {
        easeInQuad,
        easeOutQuad,
        easeInOutQuad,
        easeInCubic,
        easeOutCubic,
        easeInOutCubic,
        easeInQuart,
        easeOutQuart,
        easeInOutQuart,
        easeInQuint,
        easeOutQuint,
        easeInOutQuint,
        easeInSine,
        easeOutSine,
        easeInOutSine,
        easeInExpo,
        easeOutExpo,
        easeInOutExpo,
        easeInCirc,
        easeOutCirc,
        easeInOutCirc,
        linear,
        spring,
        easeInBounce,
        easeOutBounce,
        easeInOutBounce,
        easeInBack,
        easeOutBack,
        easeInOutBack,
        easeInElastic,
        easeOutElastic,
        easeInOutElastic,
        punch,
    }

    private enum Kind
    {
        Init,
        MoveTo,
        MoveAdd,
        RotateTo,
        ScaleTo,
        ShakePosition,
        ValueTo,
    }

    private Kind m_kind;
    private Hashtable m_args;
    private float m_time;
    private float m_delay;
    private EaseType m_easeType;
    private bool m_isLocal;
    private float m_elapsed;
    private bool m_running;
    private bool m_stopped;

    private Vector3 m_fromVector;
    private Vector3 m_toVector;
    private Vector3[] m_path;
    private object m_fromValue;
    private object m_toValue;

    /// <summary>A table of tween arguments from name and value pairs.</summary>
    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable(args.Length / 2, StringComparer.OrdinalIgnoreCase);
        if (args.Length % 2 != 0)
        {
            Debug.LogError("iTween.Hash needs an even number of arguments");
            return hash;
        }
        for (int i = 0; i < args.Length; i += 2)
            hash[(string)args[i]] = args[i + 1];
        return hash;
    }

    /// <summary>Readies the object for tweens: a tween of no length that the next frame ends.</summary>
    public static void Init(GameObject target)
    {
        Launch(target, Hash("time", 0f), Kind.Init);
    }

    /// <summary>To "position" in a straight line, or along "path" unless "movetopath" is false.</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.MoveTo);
    }

    /// <summary>By "amount", or by "x", "y" and "z".</summary>
    public static void MoveAdd(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.MoveAdd);
    }

    /// <summary>To the euler angles "rotation", each axis the short way round.</summary>
    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.RotateTo);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.ScaleTo);
    }

    /// <summary>Sets the scale to "scale" at once and tweens it back to the scale it had.</summary>
    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        args = Copy(args);
        Vector3 original = target.transform.localScale;
        target.transform.localScale = ToVector3(args["scale"], original);
        args["scale"] = original;
        Launch(target, args, Kind.ScaleTo);
    }

    /// <summary>Shakes around the position it starts at by up to "x", "y" and "z", dying down to rest there.</summary>
    public static void ShakePosition(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.ShakePosition);
    }

    /// <summary>Tweens a float or a Color from "from" to "to" and hands each value to "onupdate".</summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.ValueTo);
    }

    /// <summary>Stops every tween on the object where it is; none of them completes.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.m_stopped = true;
            Destroy(tween);
        }
    }

    /// <summary>The point at percent (0 to 1) of a smooth curve through the path's points.</summary>
    public static Vector3 PointOnPath(Vector3[] path, float percent)
    {
        if (path.Length == 1)
            return path[0];
        int last = path.Length - 1;
        percent = Mathf.Clamp01(percent);
        int section = Mathf.Min(Mathf.FloorToInt(percent * last), last - 1);
        float u = percent * last - section;
        Vector3 p1 = path[section];
        Vector3 p2 = path[section + 1];
        // The ends are extended in a straight line so that the curve starts and ends on the path's
        // ends.
        Vector3 p0 = section > 0 ? path[section - 1] : p1 + (p1 - p2);
        Vector3 p3 = section + 2 <= last ? path[section + 2] : p2 + (p2 - p1);
        return 0.5f * ((2f * p1) + (-p0 + p2) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u)
            + (-p0 + 3f * p1 - 3f * p2 + p3) * (u * u * u));
    }

    /// <summary>The length of the curve that PointOnPath follows, measured in short straight steps.</summary>
    public static float PathLength(Vector3[] path)
    {
        int steps = path.Length * 20;
        float length = 0f;
        Vector3 previous = PointOnPath(path, 0f);
        for (int i = 1; i <= steps; i++)
        {
            Vector3 point = PointOnPath(path, (float)i / steps);
            length += Vector3.Distance(previous, point);
            previous = point;
        }
        return length;
    }

    /// <summary>Puts the object's local position at percent (0 to 100) of the path.</summary>
    public static void PutOnPathLocal(GameObject target, Vector3[] path, float percent)
    {
        target.transform.localPosition = PointOnPath(path, percent / 100f);
    }

    private static void Launch(GameObject target, Hashtable args, Kind kind)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.m_kind = kind;
        tween.m_args = Copy(args);
        tween.m_time = ToFloat(tween.m_args["time"], 0f);
        tween.m_delay = ToFloat(tween.m_args["delay"], 0f);
        tween.m_easeType = tween.m_args["easetype"] is EaseType ? (EaseType)tween.m_args["easetype"] : EaseType.linear;
        tween.m_isLocal = tween.m_args["islocal"] is bool && (bool)tween.m_args["islocal"];
    }

    private static Hashtable Copy(Hashtable args)
    {
        var copy = new Hashtable(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry entry in args)
            copy[entry.Key] = entry.Value;
        return copy;
    }

    private void Update()
    {
        if (m_stopped)
            return;
        m_elapsed += Time.deltaTime;
        if (!m_running)
        {
            if (m_elapsed < m_delay)
                return;
            m_elapsed -= m_delay;
            m_running = true;
            Begin();
            Callback("onstart", null);
            if (m_stopped)
                return;
        }
        float percent = m_time > 0f ? Mathf.Clamp01(m_elapsed / m_time) : 1f;
        if (percent >= 1f)
        {
            object last = Apply(1f, true);
            Callback("onupdate", last);
            m_stopped = true;
            Callback("oncomplete", null);
            Destroy(this);
            return;
        }
        object value = Apply(Ease(m_easeType, percent), false);
        Callback("onupdate", value);
    }

    /// <summary>Takes the start values when the delay is over.</summary>
    private void Begin()
    {
        Transform t = transform;
        switch (m_kind)
        {
            case Kind.MoveTo:
                m_fromVector = m_isLocal ? t.localPosition : t.position;
                object path = m_args["path"];
                bool moveToPath = !(m_args["movetopath"] is bool) || (bool)m_args["movetopath"];
                if (path is Vector3[] && moveToPath)
                {
                    m_path = (Vector3[])path;
                    m_toVector = m_path[m_path.Length - 1];
                }
                else
                {
                    m_toVector = ToVector3(m_args["position"], m_fromVector);
                }
                break;
            case Kind.MoveAdd:
                m_fromVector = m_isLocal ? t.localPosition : t.position;
                m_toVector = m_fromVector + Amount(Vector3.zero);
                break;
            case Kind.RotateTo:
                m_fromVector = m_isLocal ? t.localEulerAngles : t.eulerAngles;
                Vector3 rotation = ToVector3(m_args["rotation"], m_fromVector);
                m_toVector = new Vector3(NearAngle(m_fromVector.x, rotation.x), NearAngle(m_fromVector.y, rotation.y), NearAngle(m_fromVector.z, rotation.z));
                break;
            case Kind.ScaleTo:
                m_fromVector = t.localScale;
                m_toVector = ToVector3(m_args["scale"], m_fromVector);
                break;
            case Kind.ShakePosition:
                m_fromVector = m_isLocal ? t.localPosition : t.position;
                m_toVector = Amount(Vector3.zero);
                break;
            case Kind.ValueTo:
                m_fromValue = m_args["from"];
                m_toValue = m_args["to"];
                break;
        }
    }

    /// <summary>Sets the value at the eased fraction; returns what "onupdate" is given.</summary>
    private object Apply(float eased, bool end)
    {
        Transform t = transform;
        switch (m_kind)
        {
            case Kind.MoveTo:
            case Kind.MoveAdd:
                Vector3 position = end ? m_toVector
                    : m_path != null ? PointOnPath(m_path, eased)
                    : m_fromVector + (m_toVector - m_fromVector) * eased;
                if (m_isLocal)
                    t.localPosition = position;
                else
                    t.position = position;
                break;
            case Kind.RotateTo:
                Vector3 angles = end ? m_toVector : m_fromVector + (m_toVector - m_fromVector) * eased;
                if (m_isLocal)
                    t.localEulerAngles = angles;
                else
                    t.eulerAngles = angles;
                break;
            case Kind.ScaleTo:
                t.localScale = end ? m_toVector : m_fromVector + (m_toVector - m_fromVector) * eased;
                break;
            case Kind.ShakePosition:
                float strength = end ? 0f : 1f - eased;
                Vector3 offset = new Vector3(
                    UnityEngine.Random.Range(-m_toVector.x, m_toVector.x),
                    UnityEngine.Random.Range(-m_toVector.y, m_toVector.y),
                    UnityEngine.Random.Range(-m_toVector.z, m_toVector.z)) * strength;
                if (m_isLocal)
                    t.localPosition = m_fromVector + offset;
                else
                    t.position = m_fromVector + offset;
                break;
            case Kind.ValueTo:
                if (m_fromValue is Color)
                {
                    Color from = (Color)m_fromValue;
                    Color to = (Color)m_toValue;
                    return end ? to : new Color(from.r + (to.r - from.r) * eased, from.g + (to.g - from.g) * eased,
                        from.b + (to.b - from.b) * eased, from.a + (to.a - from.a) * eased);
                }
                float fromFloat = ToFloat(m_fromValue, 0f);
                float toFloat = ToFloat(m_toValue, 0f);
                return end ? toFloat : fromFloat + (toFloat - fromFloat) * eased;
        }
        return m_args["onupdateparams"];
    }

    private void Callback(string name, object value)
    {
        object callback = m_args[name];
        if (callback == null)
            return;
        object parameters = name == "onupdate" ? value : m_args[name + "params"];
        var action = callback as Action<object>;
        if (action != null)
        {
            action(parameters);
            return;
        }
        var method = callback as string;
        if (method == null)
            return;
        GameObject target = m_args[name + "target"] as GameObject ?? gameObject;
        if (parameters != null)
            target.SendMessage(method, parameters);
        else
            target.SendMessage(method);
    }

    private Vector3 Amount(Vector3 fallback)
    {
        if (m_args["amount"] is Vector3)
            return (Vector3)m_args["amount"];
        return new Vector3(ToFloat(m_args["x"], fallback.x), ToFloat(m_args["y"], fallback.y), ToFloat(m_args["z"], fallback.z));
    }

    /// <summary>The angle equal to target, turned by whole turns to lie within half a turn of from.</summary>
    private static float NearAngle(float from, float target)
    {
        float delta = (target - from) % 360f;
        if (delta > 180f)
            delta -= 360f;
        else if (delta < -180f)
            delta += 360f;
        return from + delta;
    }

    private static float ToFloat(object value, float fallback)
    {
        if (value == null)
            return fallback;
        return Convert.ToSingle(value);
    }

    private static Vector3 ToVector3(object value, Vector3 fallback)
    {
        if (value is Vector3)
            return (Vector3)value;
        if (value is Transform)
            return ((Transform)value).position;
        return fallback;
    }

    /// <summary>The eased fraction for a linear fraction t of 0 to 1.</summary>
    private static float Ease(EaseType type, float t)
    {
        const float c1 = 1.70158f;
        const float c2 = c1 * 1.525f;
        const float c3 = c1 + 1f;
        switch (type)
        {
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
            case EaseType.easeInCubic: return t * t * t;
            case EaseType.easeOutCubic: return 1f - Mathf.Pow(1f - t, 3f);
            case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
            case EaseType.easeInQuart: return t * t * t * t;
            case EaseType.easeOutQuart: return 1f - Mathf.Pow(1f - t, 4f);
            case EaseType.easeInOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 4f) / 2f;
            case EaseType.easeInQuint: return t * t * t * t * t;
            case EaseType.easeOutQuint: return 1f - Mathf.Pow(1f - t, 5f);
            case EaseType.easeInOutQuint: return t < 0.5f ? 16f * t * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 5f) / 2f;
            case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
            case EaseType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            case EaseType.easeInExpo: return t == 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
            case EaseType.easeOutExpo: return t == 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case EaseType.easeInOutExpo:
                if (t == 0f || t == 1f) return t;
                return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
            case EaseType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
            case EaseType.easeOutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
            case EaseType.easeInOutCirc:
                return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - Mathf.Pow(-2f * t + 2f, 2f)) + 1f) / 2f;
            case EaseType.spring:
                // Overshoots and settles on 1 in a few dying swings.
                return 1f - Mathf.Cos(t * Mathf.PI * 4.5f) * Mathf.Pow(1f - t, 2.2f);
            case EaseType.easeInBounce: return 1f - Bounce(1f - t);
            case EaseType.easeOutBounce: return Bounce(t);
            case EaseType.easeInOutBounce: return t < 0.5f ? (1f - Bounce(1f - 2f * t)) / 2f : (1f + Bounce(2f * t - 1f)) / 2f;
            case EaseType.easeInBack: return c3 * t * t * t - c1 * t * t;
            case EaseType.easeOutBack: return 1f + c3 * Mathf.Pow(t - 1f, 3f) + c1 * Mathf.Pow(t - 1f, 2f);
            case EaseType.easeInOutBack:
                return t < 0.5f
                    ? (Mathf.Pow(2f * t, 2f) * ((c2 + 1f) * 2f * t - c2)) / 2f
                    : (Mathf.Pow(2f * t - 2f, 2f) * ((c2 + 1f) * (t * 2f - 2f) + c2) + 2f) / 2f;
            case EaseType.easeInElastic:
                if (t == 0f || t == 1f) return t;
                return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((t * 10f - 10.75f) * (2f * Mathf.PI / 3f));
            case EaseType.easeOutElastic:
                if (t == 0f || t == 1f) return t;
                return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
            case EaseType.easeInOutElastic:
                if (t == 0f || t == 1f) return t;
                return t < 0.5f
                    ? -(Mathf.Pow(2f, 20f * t - 10f) * Mathf.Sin((20f * t - 11.125f) * (2f * Mathf.PI / 4.5f))) / 2f
                    : (Mathf.Pow(2f, -20f * t + 10f) * Mathf.Sin((20f * t - 11.125f) * (2f * Mathf.PI / 4.5f))) / 2f + 1f;
            case EaseType.punch:
                // Swings out and back, dying down.
                return Mathf.Sin(t * Mathf.PI * 3f) * (1f - t);
            default:
                return t;
        }
    }

    private static float Bounce(float t)
    {
        const float n1 = 7.5625f;
        const float d1 = 2.75f;
        if (t < 1f / d1)
            return n1 * t * t;
        if (t < 2f / d1)
            return n1 * (t -= 1.5f / d1) * t + 0.75f;
        if (t < 2.5f / d1)
            return n1 * (t -= 2.25f / d1) * t + 0.9375f;
        return n1 * (t -= 2.625f / d1) * t + 0.984375f;
    }
}
