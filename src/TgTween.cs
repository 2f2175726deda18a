/*
 * Animates a Transform's position, facing and scale, float or Color members reached by a dotted
 * member path, and timed callbacks keyed by an integer id. The static entry points find or create
 * a per-Transform Instance and hand it a new tween. That Instance keeps one tween per slot for
 * MoveTo, LookAt and ScaleTo, and lists of member tweens matched by member name. New Instances
 * wait in s_newInstances until the next Update of a hidden singleton MonoBehaviour, created on
 * demand, merges them into s_instancesByTarget. Each frame the singleton updates every Instance,
 * starting each tween on its first frame and removing finished ones, then advances the custom
 * tweens. Every tween derives from Base, which turns elapsed time minus delay into an eased value
 * between 0 and 1.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

public class TgTween : MonoBehaviour
{
    /// <summary>
    /// Each value is an index into Instance.m_tweens. The ValueTo and ColorTo slots of that array
    /// stay empty, because those tweens are kept in per-Instance lists instead.
    /// </summary>
    public enum Type
    {
        MoveTo,
        LookAt,
        ScaleTo,
        ValueTo,
        ColorTo
    }

    /// <summary>
    /// Signature of a Custom tween's per-frame callback. It receives the seconds elapsed after the
    /// delay, capped at the duration, and the eased progress clamped to 0..1.
    /// </summary>
    public delegate void OnUpdateDelegate(float currentTime, float easeTypeCurveValue);

    /// <summary>
    /// Cache of each type's public instance members, filled on first lookup by GetMembers and
    /// GetPropertySetMethod and kept for the life of the program.
    /// </summary>
    private static Dictionary<System.Type, MemberInfo[]> MembersByType = new Dictionary<System.Type, MemberInfo[]>();
    /// <summary>
    /// Single-element argument array reused by every reflective setter call below. Each setter
    /// lambda writes its argument into it immediately before each Invoke.
    /// </summary>
    private static object[] SetMethodParamters = new object[1];
    /// <summary>
    /// Cached enum values. The count of these values sizes Instance.m_tweens, and
    /// Instance.IsPlaying() iterates over them.
    /// </summary>
    private static Type[] TypeValues = (Type[])Enum.GetValues(typeof(Type));

    /// <summary>
    /// Each read of Linear builds a new curve from (0,0) to (1,1) with slope 1 at both ends, so
    /// callers can edit the result without affecting any other tween.
    /// </summary>
    public static class EaseType
    {
        public static AnimationCurve Linear
        {
            get
            {
                return new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 0.0f, 1.0f, 1.0f), new Keyframe(1.0f, 1.0f, 1.0f, 1.0f) });
            }
        }
    }

    /// <summary>
    /// Default offset curves for MoveToTween. The single shared curve is zero at both ends, so a
    /// tween that uses it follows a straight line.
    /// </summary>
    private static class PathType
    {
        private static AnimationCurve m_linear = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 0.0f) });

        public static AnimationCurve Linear
        {
            get { return m_linear; }
        }
    }

    /// <summary>
    /// Builds a throwaway GameObject, adds each given component type, reads every public instance
    /// field and property of that component, then removes it. It then starts a one-second MoveTo,
    /// LookAt, ScaleTo and ValueTo on the object, which runs each tween path once. The object is
    /// destroyed after 1.1 s, so those tweens finish before it goes.
    /// </summary>
    public static void Prepare(params System.Type[] components)
    {
        Jitter.Prepare(typeof(TgTween), Jitter.Mode.All);
        Jitter.Prepare(typeof(TgTween).GetNestedTypes(), Jitter.Mode.All);

        var go = new GameObject("TgTween Prepare");

        foreach (var component in components)
        {
            // All listed components are added to the same object one at a time. Each one is
            // removed before the next type is added.
            var c = go.AddComponent(component);

            foreach (var memberInfo in GetMembers(component))
            {
                try
                {
                    if (memberInfo.MemberType == MemberTypes.Property)
                    {
                        var propertyInfo = memberInfo as PropertyInfo;
                        // Only the getter is run here. An exception from any getter is caught
                        // below and logged, so one failing member does not stop the loop.
                        propertyInfo.GetValue(c, null);
                    }
                    else if (memberInfo.MemberType == MemberTypes.Field)
                    {
                        var fieldInfo = memberInfo as FieldInfo;
                        fieldInfo.GetValue(c);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }

            // Removes the component at once rather than at end of frame, so the next component
            // type is added to an object without it.
            GameObject.DestroyImmediate(c);
        }

        // Puts the object at a known state, so the tweens below run from the origin with identity
        // rotation and unit scale toward Vector3.one.
        go.transform.position = Vector3.zero;
        go.transform.rotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;

        TgTween.MoveTo(
            go.transform,
            Vector3.one,
            1.0f,
            0.0f,
            false,
            Space.World);

        TgTween.LookAt(
            go.transform,
            Vector3.one,
            1.0f,
            0.0f,
            false);

        TgTween.ScaleTo(
            go.transform,
            Vector3.one * 2.0f,
            1.0f,
            0.0f,
            false);

        // The path "position.x" ends in a float field of the Vector3 struct returned by the
        // position property. This drives the branch in GetSetAccessor that writes the changed
        // struct back through the parent's setter.
        TgTween.ValueTo(
            go.transform,
            "position.x",
            1.0f,
            1.0f,
            0.0f,
            false);

        // The 1.1 s lifetime is longer than the 1 s tween duration, so every tween above reaches
        // its end value before the object is destroyed.
        GameObject.Destroy(go.gameObject, 1.1f);
    }

    /// <summary>
    /// Returns the public instance members of a type, from the cache when present. On the first
    /// call for a type, the result of reflection is stored in MembersByType.
    /// </summary>
    private static MemberInfo[] GetMembers(System.Type type)
    {
        MemberInfo[] members = null;
        if (MembersByType.TryGetValue(type, out members) == false)
        {
            members = type.GetMembers(BindingFlags.Public | BindingFlags.Instance);
            MembersByType[type] = members;
        }

        return members;
    }

    /// <summary>
    /// Returns a path curve that is 0 at time 0 and 0 at time 1. A null curve gets a new flat
    /// curve. A curve with fewer than two keys is replaced by a new one. Otherwise the passed curve
    /// itself has its end keys moved, which also resets their tangents.
    /// </summary>
    public static AnimationCurve ValidatePathCurve(AnimationCurve curve)
    {
        if (curve == null)
        {
            return new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 0.0f) });
        }
        else
        {
            // Two keys are needed so the first and last keys below are different keys.
            if (curve.keys.Length < 2)
            {
                curve = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 0.0f) });
            }

            var firstKey = curve.keys[0];
            var lastKey = curve.keys[curve.keys.Length - 1];

            if (firstKey.time != 0.0f ||
                firstKey.value != 0.0f)
            {
                curve.MoveKey(0, new Keyframe(0.0f, 0.0f));
            }

            if (lastKey.time != 1.0f ||
                lastKey.value != 0.0f)
            {
                curve.MoveKey(curve.keys.Length - 1, new Keyframe(1.0f, 0.0f));
            }
        }

        return curve;
    }

    /// <summary>
    /// Returns an ease curve that runs from value 0 at time 0 to value 1 at time 1. A null curve or
    /// one with fewer than two keys becomes a new linear curve with slope 1 at both ends. Otherwise
    /// the passed curve's end keys are moved in place.
    /// </summary>
    public static AnimationCurve ValidateEaseTypeCurve(AnimationCurve curve)
    {
        if (curve == null)
        {
            return new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 0.0f, 1.0f, 1.0f), new Keyframe(1.0f, 1.0f, 1.0f, 1.0f) });
        }
        else
        {
            if (curve.keys.Length < 2)
            {
                curve = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 0.0f, 1.0f, 1.0f), new Keyframe(1.0f, 1.0f, 1.0f, 1.0f) });
            }

            var firstKey = curve.keys[0];
            var lastKey = curve.keys[curve.keys.Length - 1];

            if (firstKey.time != 0.0f ||
                firstKey.value != 0.0f)
            {
                curve.MoveKey(0, new Keyframe(0.0f, 0.0f, 1.0f, 1.0f));
            }

            if (lastKey.time != 1.0f ||
                lastKey.value != 1.0f)
            {
                curve.MoveKey(curve.keys.Length - 1, new Keyframe(1.0f, 1.0f, 1.0f, 1.0f));
            }
        }

        return curve;
    }

    /// <summary>
    /// Returns the first public instance field or property whose name matches exactly, with case
    /// significant. Methods, events and other member kinds are skipped. Returns null when nothing
    /// matches.
    /// </summary>
    private static MemberInfo GetMemberInfo(System.Type type, string memberName)
    {
        foreach (var memberInfo in GetMembers(type))
        {
            if (memberInfo.MemberType != MemberTypes.Field &&
                memberInfo.MemberType != MemberTypes.Property)
            {
                continue;
            }

            if (memberInfo.Name == memberName)
            {
                return memberInfo;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds a property's public setter by its method name, which for a C# property is "set_"
    /// followed by the property name. It searches the same cached member list as GetMembers, and
    /// returns null when the property has no public setter.
    /// </summary>
    private static MethodInfo GetPropertySetMethod(System.Type type, string memberName)
    {
        memberName = "set_" + memberName;

        MemberInfo[] members = null;
        if (MembersByType.TryGetValue(type, out members) == false)
        {
            members = type.GetMembers(BindingFlags.Public | BindingFlags.Instance);
            MembersByType[type] = members;
        }

        foreach (var memberInfo in members)
        {
            if (memberInfo.MemberType != MemberTypes.Method)
            {
                continue;
            }

            if (memberInfo.Name == memberName)
            {
                return memberInfo as MethodInfo;
            }
        }

        return null;
    }

    /// <summary>
    /// Builds the per-frame writer for a path that ends in a field. When the field's owner is a
    /// value type reached through a parent member, writing the field only changes a boxed copy. In
    /// that case the writer also stores the changed copy back into the parent's field or property.
    /// Example: for "position.x" on a Transform, each call sets x on a copy of position, then calls
    /// set_position with that copy.
    /// </summary>
    private static Action<T> GetSetAccessor<T>(
        object valueOwner,
        object prevValueOwner,
        Func<object> getValueOwner,
        FieldInfo fieldInfo,
        MemberInfo prevMemberInfo)
    {
        Action<T> setValue = null;

        // A null prevValueOwner means the field belongs directly to the component, so nothing
        // needs writing back.
        if (prevValueOwner != null && valueOwner.GetType().IsValueType == true)
        {
            if (prevMemberInfo.MemberType == MemberTypes.Field)
            {
                var prevFieldInfo = prevMemberInfo as FieldInfo;

                setValue = (T newValue) =>
                {
                    // The owner is read fresh from the parent on every call, so the write-back
                    // keeps other members of the struct (such as position.y) that changed since
                    // the tween was built.
                    valueOwner = getValueOwner();
                    fieldInfo.SetValue(valueOwner, newValue);
                    prevFieldInfo.SetValue(prevValueOwner, valueOwner);
                };
            }
            else if (prevMemberInfo.MemberType == MemberTypes.Property)
            {
                var prevSetMethod = GetPropertySetMethod(prevValueOwner.GetType(), prevMemberInfo.Name);

                setValue = (T newValue) =>
                {
                    valueOwner = getValueOwner();
                    fieldInfo.SetValue(valueOwner, newValue);
                    // The same shared argument array is used, so it must be filled right before
                    // this Invoke and not earlier.
                    SetMethodParamters[0] = valueOwner;
                    prevSetMethod.Invoke(prevValueOwner, SetMethodParamters);
                };
            }
        }
        else
        {
            setValue = (T newValue) =>
            {
                fieldInfo.SetValue(valueOwner, newValue);
            };
        }

        return setValue;
    }

    /// <summary>
    /// Builds the per-frame writer for a path that ends in a property. The value goes through the
    /// property's public setter. For a value-type owner reached through a parent member, the box
    /// captured when this writer was built is updated by the setter and then stored back into the
    /// parent.
    /// </summary>
    private static Action<T> GetSetAccessor<T>(
        object valueOwner,
        object prevValueOwner,
        PropertyInfo propertyInfo,
        MemberInfo prevMemberInfo)
    {
        Action<T> setValue = null;

        // This is looked up once here, not on every frame, and every branch below uses it.
        var setMethod = GetPropertySetMethod(valueOwner.GetType(), propertyInfo.Name);

        if (prevValueOwner != null && valueOwner.GetType().IsValueType == true)
        {
            if (prevMemberInfo.MemberType == MemberTypes.Field)
            {
                var prevFieldInfo = prevMemberInfo as FieldInfo;

                setValue = (T newValue) =>
                {
                    // The argument array is filled twice in this lambda: first with the new value
                    // for the member's setter, then with the updated owner for the parent's
                    // setter.
                    SetMethodParamters[0] = newValue;
                    setMethod.Invoke(valueOwner, SetMethodParamters);
                    prevFieldInfo.SetValue(prevValueOwner, valueOwner);
                };
            }
            else if (prevMemberInfo.MemberType == MemberTypes.Property)
            {
                var prevSetMethod = GetPropertySetMethod(prevValueOwner.GetType(), prevMemberInfo.Name);

                setValue = (T newValue) =>
                {
                    SetMethodParamters[0] = newValue;
                    setMethod.Invoke(valueOwner, SetMethodParamters);
                    SetMethodParamters[0] = valueOwner;
                    prevSetMethod.Invoke(prevValueOwner, SetMethodParamters);
                };
            }
        }
        else
        {
            // The owner is a reference type or the component itself, so setting the property on it
            // is enough.
            setValue = (T newValue) =>
            {
                SetMethodParamters[0] = newValue;
                setMethod.Invoke(valueOwner, SetMethodParamters);
            };
        }

        return setValue;
    }

    /// <summary>
    /// The hidden component whose Update drives all tweens. EnsureSingletonExist creates it, and a
    /// destroyed one is replaced on the next call that needs it.
    /// </summary>
    static TgTween s_singleton = null;
    /// <summary>
    /// Seeded from the current millisecond, so the seed is one of only 1000 values (0..999).
    /// </summary>
    static System.Random s_random = new System.Random(DateTime.Now.Millisecond);
    /// <summary>
    /// Instances updated each frame. Update is the only place entries are added or removed, so the
    /// dictionary never changes while Update iterates it.
    /// </summary>
    static readonly Dictionary<Transform, Instance> s_instancesByTarget = new Dictionary<Transform, Instance>(16);
    /// <summary>
    /// Instances created since the last Update. They are kept apart so that a callback starting a
    /// tween on a new target during Update never changes s_instancesByTarget mid-loop.
    /// </summary>
    static readonly Dictionary<Transform, Instance> s_newInstances = new Dictionary<Transform, Instance>(16);
    /// <summary>
    /// Custom tweens by caller-chosen id. Registering an id again replaces the tween stored under
    /// it.
    /// </summary>
    static readonly Dictionary<int, CustomTween> s_customTweensById = new Dictionary<int, CustomTween>(16);

    /// <summary>
    /// Creates the driver object on first use. Unity's overloaded null comparison treats a
    /// destroyed singleton as null, so a new one is made after the old one is destroyed.
    /// </summary>
    static void EnsureSingletonExist()
    {
        if (s_singleton == null || s_singleton.gameObject == null)
        {
            s_singleton = new GameObject("TgTween").AddComponent<TgTween>();
            s_singleton.hideFlags = HideFlags.HideAndDontSave;
        }
    }

    /// <summary>
    /// Returns the Instance for a target from either dictionary, or creates one and stages it in
    /// s_newInstances. The singleton is ensured first, so the staged Instance will be picked up by
    /// an Update.
    /// </summary>
    private static Instance GetInstance(Transform target)
    {
        EnsureSingletonExist();

        // A null target is logged and yields null. Every caller checks for null before using the
        // result.
        if (target == null || target.gameObject == null)
        {
            Debug.LogError("TgTween.GetInstance failed - target is null");
            return null;
        }

        Instance instance = null;

        // The live dictionary is checked before the staged one, so a target never gets a second
        // Instance while its first one is still staged.
        if (s_instancesByTarget.TryGetValue(target, out instance) == false)
        {
            if (s_newInstances.TryGetValue(target, out instance) == false)
            {
                instance = new Instance(target);
                s_newInstances.Add(target, instance);
            }
        }

        return instance;
    }

    /// <summary>
    /// Picks an id in 10000..99999 (the upper bound of Next is exclusive) that is not registered as
    /// a custom tween. It checks at most 30 draws, and after the 30th failed check it returns the
    /// last draw without checking it.
    /// </summary>
    public static int GetRandomId()
    {
        var id = s_random.Next(10000, 100000);

        var randomTryCount = 30;
        while(randomTryCount-- > 0)
        {
            if(s_customTweensById.ContainsKey(id) == false)
            {
                break;
            }

            id = s_random.Next(10000, 100000);
        }

        return id;
    }

    /// <summary>
    /// The ease curve maps normalized time to progress. The forward and up curves are evaluated at
    /// that progress, multiplied by the travel distance, and added along two directions fixed in
    /// MoveToTween. Any MoveTo already on the target is stopped and replaced, which fires its
    /// onComplete if it had started.
    /// </summary>
    public static void MoveTo(
        Transform target,
        Vector3 position,
        float time,
        float delay,
        bool ignoreTimeScale,
        Space space,
        AnimationCurve easeTypeCurve,
        AnimationCurve moveForwardCurve,
        AnimationCurve moveUpCurve,
        Action onStart = null,
        Action onUpdate = null,
        Action onComplete = null)
    {
        // The tween is only created here. It starts on the next singleton Update, but its start
        // position is read right away in the MoveToTween constructor.
        Instance instance = GetInstance(target);
        if (instance != null)
        {
            instance.InitMoveTo(
                position,
                time,
                delay,
                ignoreTimeScale,
                space,
                easeTypeCurve,
                moveForwardCurve,
                moveUpCurve,
                onStart,
                onUpdate,
                onComplete);
        }
    }

    /// <summary>
    /// Passes null curves, which become a linear ease and zero offsets, so the target moves in a
    /// straight line.
    /// </summary>
    public static void MoveTo(
        Transform target,
        Vector3 position,
        float time,
        float delay = 0.0f,
        bool ignoreTimeScale = false,
        Space space = Space.World,
        Action onStart = null,
        Action onUpdate = null,
        Action onComplete = null)
    {
        MoveTo(target, position, time, delay, ignoreTimeScale, space, null, null, null, onStart, onUpdate, onComplete);
    }

    /// <summary>
    /// Turns the target from its rotation at call time toward facing position. Any LookAt already
    /// on the target is replaced.
    /// </summary>
    public static void LookAt(
        Transform target,
        Vector3 position,
        float time,
        float delay,
        bool ignoreTimeScale,
        AnimationCurve easeTypeCurve,
        Action onStart = null,
        Action onUpdate = null,
        Action onComplete = null)
    {
        Instance instance = GetInstance(target);
        if (instance != null)
        {
            instance.InitLookAt(
                position,
                time,
                delay,
                ignoreTimeScale,
                easeTypeCurve,
                onStart,
                onUpdate,
                onComplete);
        }
    }

    /// <summary>
    /// Null ease curve gives linear progress.
    /// </summary>
    public static void LookAt(
        Transform target,
        Vector3 position,
        float time,
        float delay = 0.0f,
        bool ignoreTimeScale = false,
        Action onStart = null,
        Action onUpdate = null,
        Action onComplete = null)
    {
        LookAt(target, position, time, delay, ignoreTimeScale, null, onStart, onUpdate, onComplete);
    }

    /// <summary>
    /// Tweens localScale from its value at call time to scale. Any ScaleTo already on the target is
    /// replaced.
    /// </summary>
    public static void ScaleTo(
        Transform target,
        Vector3 scale,
        float time,
        float delay,
        bool ignoreTimeScale,
        AnimationCurve easeTypeCurve,
        Action onStart = null,
        Action onUpdate = null,
        Action onComplete = null)
    {
        Instance instance = GetInstance(target);
        if (instance != null)
        {
            instance.InitScaleTo(scale, time, delay, ignoreTimeScale, easeTypeCurve, onStart, onUpdate, onComplete);
        }
    }

    /// <summary>
    /// Null ease curve gives linear progress.
    /// </summary>
    public static void ScaleTo(
        Transform target,
        Vector3 scale,
        float time,
        float delay = 0.0f,
        bool ignoreTimeScale = false,
        Action onStart = null,
        Action onUpdate = null,
        Action onComplete = null)
    {
        ScaleTo(target, scale, time, delay, ignoreTimeScale, null, onStart, onUpdate, onComplete);
    }

    /// <summary>
    /// T, as known at compile time, selects both the component fetched from the target's GameObject
    /// and the type whose members are resolved. memberName is a dot-separated path ending in a
    /// float, or a Material followed by one shader property name that starts with '_'.
    /// </summary>
    public static void ValueTo<T>(
        T target,
        string memberName,
        float value,
        float time,
        float delay,
        bool ignoreTimeScale,
        AnimationCurve easeTypeCurve,
        Action onStart = null,
        Action onUpdate = null,
        Action onComplete = null) where T : Component
    {
        if (target == null)
        {
            return;
        }

        // Tweens are grouped under the component's Transform, so every component on one GameObject
        // shares a single Instance.
        Instance instance = GetInstance(target.transform);
        if (instance != null)
        {
            instance.InitValueTo(
                typeof(T),
                memberName,
                value,
                time,
                delay,
                ignoreTimeScale,
                easeTypeCurve,
                onStart,
                onUpdate,
                onComplete);
        }
    }

    /// <summary>
    /// Null ease curve gives linear progress.
    /// </summary>
    public static void ValueTo<T>(
        T target,
        string memberName,
        float value,
        float time,
        float delay = 0.0f,
        bool ignoreTimeScale = false,
        Action onStart = null,
        Action onUpdate = null,
        Action onComplete = null) where T : Component
    {
        ValueTo<T>(target, memberName, value, time, delay, ignoreTimeScale, null, onStart, onUpdate, onComplete);
    }

    /// <summary>
    /// Same as ValueTo, but the path must end in a Color, or in a Material shader color property
    /// whose name starts with '_'.
    /// </summary>
    public static void ColorTo<T>(
        T target,
        string memberName,
        Color value,
        float time,
        float delay,
        bool ignoreTimeScale,
        AnimationCurve easeTypeCurve,
        Action onStart = null,
        Action onUpdate = null,
        Action onComplete = null) where T : Component
    {
        if (target == null)
        {
            return;
        }

        Instance instance = GetInstance(target.transform);
        if (instance != null)
        {
            instance.InitColorTo(
                typeof(T),
                memberName,
                value,
                time,
                delay,
                ignoreTimeScale,
                easeTypeCurve,
                onStart,
                onUpdate,
                onComplete);
        }
    }

    public static void ColorTo<T>(
        T target,
        string memberName,
        Color value,
        float time,
        float delay = 0.0f,
        bool ignoreTimeScale = false,
        Action onStart = null,
        Action onUpdate = null,
        Action onComplete = null) where T : Component
    {
        ColorTo<T>(target, memberName, value, time, delay, ignoreTimeScale, null, onStart, onUpdate, onComplete);
    }

    /// <summary>
    /// Registers a tween tied to no Transform. Each frame it reports its elapsed time and eased
    /// value to onUpdate, and it runs until its duration passes or Stop(id) is called.
    /// </summary>
    public static void Custom(
        int id,
        float time,
        float delay,
        bool ignoreTimeScale,
        AnimationCurve easeTypeCurve,
        Action onStart = null,
        OnUpdateDelegate onUpdate = null,
        Action onComplete = null)
    {
        // Needed before the constructor below, because CustomTween uses the singleton's transform
        // as its target.
        EnsureSingletonExist();

        CustomTween customTween = null;
        // A tween that has not started yet ignores Stop, so replacing it before its first frame
        // does not fire its onComplete.
        if (s_customTweensById.TryGetValue(id, out customTween) == true)
        {
            customTween.Stop();
        }

        // The new tween starts on the next singleton Update, which takes its start time then and
        // not now.
        s_customTweensById[id] = new CustomTween(
            time,
            delay,
            ignoreTimeScale,
            easeTypeCurve,
            onStart,
            onUpdate,
            onComplete);
    }

    /// <summary>
    /// Null ease curve gives linear progress.
    /// </summary>
    public static void Custom(
        int id,
        float time,
        float delay = 0.0f,
        bool ignoreTimeScale = false,
        Action onStart = null,
        OnUpdateDelegate onUpdate = null,
        Action onComplete = null)
    {
        Custom(id, time, delay, ignoreTimeScale, null, onStart, onUpdate, onComplete);
    }

    /// <summary>
    /// Both dictionaries are checked, so a tween requested this frame, before any Update, counts as
    /// playing. A tween still in its delay also counts.
    /// </summary>
    public static bool IsPlaying(Transform target, Type type)
    {
        if (target == null || target.gameObject == null)
        {
            return false;
        }

        Instance instance = null;
        // The out variable is overwritten by the second lookup only when the first one fails.
        if (s_instancesByTarget.TryGetValue(target, out instance) == false &&
            s_newInstances.TryGetValue(target, out instance) == false)
        {
            return false;
        }

        return instance.IsPlaying(type);
    }

    public static bool IsPlaying(Transform target)
    {
        if (target == null || target.gameObject == null)
        {
            return false;
        }

        Instance instance = null;
        if (s_instancesByTarget.TryGetValue(target, out instance) == false &&
            s_newInstances.TryGetValue(target, out instance) == false)
        {
            return false;
        }

        return instance.IsPlaying();
    }

    /// <summary>
    /// True from the Custom call until the tween is removed. This includes the delay and the time
    /// before its first frame.
    /// </summary>
    public static bool IsPlaying(int id)
    {
        return s_customTweensById.ContainsKey(id);
    }

    /// <summary>
    /// Only an Instance with a tween of that type is affected. An unknown target is ignored.
    /// </summary>
    public static void Stop(Transform target, Type type)
    {
        if (target == null)
        {
            return;
        }

        Instance instance = null;
        if (s_instancesByTarget.TryGetValue(target, out instance) == true ||
            s_newInstances.TryGetValue(target, out instance) == true)
        {
            instance.Stop(type);
        }
    }

    /// <summary>
    /// The id is removed before Stop fires onComplete. A callback that registers a new tween under
    /// the same id therefore keeps it.
    /// </summary>
    public static void Stop(int id)
    {
        CustomTween customTween = null;
        if (s_customTweensById.TryGetValue(id, out customTween) == true)
        {
            // Removing the id first is what lets the new registration survive.
            s_customTweensById.Remove(id);
            customTween.Stop();
        }
    }

    /// <summary>
    /// Stops every slot tween and every value and color tween on the target, firing onComplete for
    /// each one that had started.
    /// </summary>
    public static void StopAll(Transform target)
    {
        if (target == null || target.gameObject == null)
        {
            return;
        }

        Instance instance = null;
        if (s_instancesByTarget.TryGetValue(target, out instance) == true ||
            s_newInstances.TryGetValue(target, out instance) == true)
        {
            instance.StopAll();
        }
    }

    /// <summary>
    /// Reused every frame to collect Instances to drop after the loop, since entries cannot be
    /// removed while the dictionary is being enumerated.
    /// </summary>
    readonly List<Transform> localVar_destroyedTargets = new List<Transform>(10);
    /// <summary>
    /// Each frame does four steps in order: merge staged Instances, update live ones, drop those
    /// flagged as destroyed, then advance custom tweens. An Instance flags itself during its own
    /// Update once its Transform is gone, and the flag is checked at the top of the loop, so it is
    /// removed on the following frame.
    /// </summary>
    private void Update()
    {
        // Cleared at the start, not the end, so the list holds nothing from a previous frame.
        localVar_destroyedTargets.Clear();

        // add new instances
        if (s_newInstances.Count > 0)
        {
            foreach (var pair in s_newInstances)
            {
                s_instancesByTarget.Add(pair.Key, pair.Value);
            }

            s_newInstances.Clear();
        }

        // Callbacks fired inside instance.Update may create Instances. Those go into
        // s_newInstances, not this dictionary, so this enumeration is not disturbed.
        foreach (var pair in s_instancesByTarget)
        {
            var instance = pair.Value;
            // A destroyed Instance is skipped without updating, and its tweens are never stopped,
            // so their onComplete callbacks do not fire.
            if (instance.Destroyed == true)
            {
                localVar_destroyedTargets.Add(pair.Key);
                continue;
            }

            instance.Update();
        }

        // Removal waits until the loop is finished.
        for (int i = 0; i < localVar_destroyedTargets.Count; i++)
        {
            s_instancesByTarget.Remove(localVar_destroyedTargets[i]);
        }

        // Custom tweens always advance after all Transform tweens in the same frame.
        UpdateCustomTweens();
    }

    readonly List<KeyValuePair<int, CustomTween>> localVar_customTweens = new List<KeyValuePair<int, CustomTween>>(16);
    /// <summary>
    /// Starts a custom tween lazily on its first frame, so its time base is taken from here and not
    /// from the Custom call. Finished or stopped tweens have their ids removed, then are stopped,
    /// which fires onComplete. The loop walks a copy, so callbacks may start new tweens.
    /// </summary>
    private void UpdateCustomTweens()
    {
        // The snapshot lets Custom and Stop(id) change s_customTweensById from inside callbacks
        // during this loop.
        localVar_customTweens.Clear();
        localVar_customTweens.AddRange(s_customTweensById);

        foreach(var pair in localVar_customTweens)
        {
            var customTween = pair.Value;
            CustomTween currentTween = null;
            // Skips ids removed or re-registered with a new tween by a callback earlier in this
            // pass.
            if(s_customTweensById.TryGetValue(pair.Key, out currentTween) == false || currentTween != customTween)
            {
                continue;
            }

            // A tween stopped by other code has IsDone set, so this check keeps it from being
            // started again.
            if(customTween.IsRun == false && customTween.IsDone == false)
            {
                customTween.Start();
            }

            customTween.Update();
            if(customTween.IsDone == true)
            {
                // onUpdate may have registered a new tween under this id. In that case the id now
                // holds the new tween, which must stay registered, and only the old one is
                // stopped.
                if(s_customTweensById.TryGetValue(pair.Key, out currentTween) == true && currentTween == customTween)
                {
                    s_customTweensById.Remove(pair.Key);
                }
                // Stop fires onComplete. It runs after the removal, so a completion callback can
                // reuse the id.
                customTween.Stop();
            }
        }
    }

    /// <summary>
    /// Contract between the update loops and the tweens. IsRun is true from Start until Stop.
    /// IsDone becomes true once elapsed time reaches the duration, or when Stop is called.
    /// </summary>
    interface ITween
    {
        void Start();
        void Start(float time);
        void Update();
        void Stop();

        bool IsRun { get; }
        bool IsDone { get; }
    }

    /// <summary>
    /// Shared timing for every tween. A NaN start time means not running. Update turns the time
    /// since start, minus the delay, into progress that is eased and clamped to 0..1, and then
    /// hands it to OnUpdate. Stop ends the tween and fires onComplete.
    /// </summary>
    abstract class Base : ITween
    {
        /// <summary>
        /// One linear curve instance shared by every tween created without an ease curve.
        /// </summary>
        private static AnimationCurve s_easeTypeLinear = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 0.0f, 1.0f, 1.0f), new Keyframe(1.0f, 1.0f, 1.0f, 1.0f) });

        /// <summary>
        /// Tied to the NaN marker: Start sets a real start time and Stop puts NaN back.
        /// </summary>
        public bool IsRun
        {
            get { return !float.IsNaN(m_startTime); }
        }

        public bool IsDone
        {
            get { return m_done; }
        }

        protected readonly Transform m_target;

        /// <summary>
        /// NaN until Start runs. The owner starts the tween on its first frame, not when it is
        /// created.
        /// </summary>
        private float m_startTime = float.NaN;
        private float m_time;
        private float m_delay;
        private bool m_ignoreTimeScale;
        private AnimationCurve m_easeTypeCurve;
        private float m_currentTime;
        private bool m_done;

        private Action m_onStart;
        private Action m_onUpdate;
        private Action m_onComplete;

        public Base(
            Transform target,
            float time,
            float delay,
            bool ignoreTimeScale,
            AnimationCurve easeTypeCurve,
            Action onStart,
            Action onUpdate,
            Action onComplete)
        {
            m_target = target;
            // A negative duration becomes 0. A zero-length tween jumps to its end value on the
            // first frame after the delay.
            m_time = time < 0.0f ? 0.0f : time;
            // A negative delay is kept here and read in Start as a head start.
            m_delay = delay;
            m_ignoreTimeScale = ignoreTimeScale;
            // A null curve falls back to the shared linear curve.
            m_easeTypeCurve = easeTypeCurve == null ? s_easeTypeLinear : easeTypeCurve;
            m_onStart = onStart;
            m_onUpdate = onUpdate;
            m_onComplete = onComplete;
        }

        /// <summary>
        /// A negative delay means starting partway through. With delay -0.5 and time 2, the tween
        /// begins already 0.5 s in. The head start is clamped to the duration, so delay -3 with
        /// time 2 finishes on the first Update.
        /// </summary>
        public void Start()
        {
            // A zero or positive delay gives no head start and is applied later in Update.
            float time = m_delay < 0.0f ? Mathf.Abs(m_delay) : 0.0f;
            Start(time);
        }

        /// <summary>
        /// Starting a running tween is logged and ignored, so the original start time stays in
        /// place.
        /// </summary>
        public void Start(float time)
        {
            if (IsRun == true)
            {
                Debug.LogError("Tween already started");
                return;
            }

            // The start time is moved back by the head start, clamped to 0..m_time. Example: Time
            // 10, head start 0.5, gives a start time of 9.5.
            m_startTime = GetUnityTime() - Mathf.Clamp(time, 0.0f, m_time);
            m_currentTime = 0.0f;
            m_done = false;

            // Once a negative delay has been used as a head start, it is zeroed so Update does not
            // subtract it as a wait.
            if (m_delay < 0.0f)
            {
                m_delay = 0.0f;
            }

            // The subclass hook runs before the caller's onStart.
            OnStart();
            if (m_onStart != null)
            {
                m_onStart();
            }
        }

        /// <summary>
        /// Example with time 2, delay 1, started at 10. At Time 10.8, 0.8 is below the delay, so
        /// nothing happens. At 11.5, 1.5 minus 1 gives 0.5, so t is 0.25 and the curve is evaluated
        /// there. At 13.2, 2.2 is capped to 2, the end value is applied, and the tween is marked
        /// done.
        /// </summary>
        public void Update()
        {
            if (IsRun == false)
            {
                return;
            }

            // Elapsed time is measured from an absolute start time, so frames with no Update, such
            // as while the GameObject is inactive, still count.
            m_currentTime = GetUnityTime() - m_startTime;
            if (m_currentTime < m_delay)
            {
                return;
            }

            // Elapsed time is capped at the duration, so the last frame applies exactly the end
            // value.
            m_currentTime = m_currentTime - m_delay;
            if (m_currentTime > m_time)
            {
                m_currentTime = m_time;
            }

            // Unity's null comparison catches a destroyed target. The tween ends without writing,
            // and the owner's later Stop still fires onComplete.
            if (m_target == null)
            {
                m_done = true;
                return;
            }

            // After the cap above, this always holds once the delay has passed, so every such
            // frame writes a value.
            if (m_currentTime <= m_time)
            {
                float easeTypeCurveValue = GetEasyTypeCurveValue(m_currentTime);
                // Values a custom curve produces outside 0..1 are cut off here, so overshoot
                // shapes reach neither below the start nor past the end.
                easeTypeCurveValue = Mathf.Clamp(easeTypeCurveValue, 0.0f, 1.0f);

                OnUpdate(m_currentTime, easeTypeCurveValue);

                if (m_onUpdate != null)
                {
                    m_onUpdate();
                }
            }

            // Marked done on the same frame the final value is written. Owners then call Stop,
            // which fires onComplete.
            if (m_currentTime >= m_time)
            {
                m_done = true;
            }
        }

        /// <summary>
        /// Does nothing if the tween never started, so onComplete fires only for started tweens,
        /// and only once, because IsRun becomes false.
        /// </summary>
        public void Stop()
        {
            if (IsRun == false)
            {
                return;
            }

            // The done flag stays set after Stop, and only Start resets it.
            m_startTime = float.NaN;
            m_done = true;

            OnStop();

            if (m_onComplete != null)
            {
                m_onComplete();
            }
        }

        protected abstract void OnUpdate(float currentTime, float easeTypeCurveValue);
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }

        /// <summary>
        /// Normalizes elapsed time to 0..1 before evaluating the curve. A zero duration returns the
        /// curve at 1, which avoids dividing by zero. Example: 0.5 s of a 2 s tween evaluates the
        /// curve at 0.25.
        /// </summary>
        private float GetEasyTypeCurveValue(float currentTime)
        {
            var t = (m_time == 0.0f ? 1.0f : currentTime / m_time);
            return m_easeTypeCurve.Evaluate(t);
        }

        /// <summary>
        /// Time.time follows Time.timeScale and stops when it is 0. realtimeSinceStartup does not,
        /// so tweens set to ignore time scale keep moving while the game is paused.
        /// </summary>
        private float GetUnityTime()
        {
            return m_ignoreTimeScale == false ? Time.time : Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Links a value or color tween to its component and member path. Tween can be set so a
    /// replacement can take an entry's place in the list.
    /// </summary>
    class TweenInfo
    {
        public TweenInfo(Component component, string memberName, ITween tween)
        {
            Component = component;
            MemberName = memberName;
            Tween = tween;
        }

        public Component Component { get; private set; }
        public string MemberName { get; private set; }
        /// <summary>
        /// Reassigned by InitValueTo and InitColorTo when the same member name is tweened again.
        /// </summary>
        public ITween Tween { get; set; }
    }

    /// <summary>
    /// Holds all tweens on one Transform. The Instance stops updating its tweens while its
    /// GameObject is inactive, and flags itself destroyed once the Transform is gone.
    /// </summary>
    class Instance
    {
        private Transform m_target;
        private GameObject m_gameObject;
        /// <summary>
        /// One slot per Type value. A new tween of a type replaces the one in its slot.
        /// </summary>
        private ITween[] m_tweens = new ITween[TgTween.TypeValues.Length];
        private bool m_destroyed;

        private List<TweenInfo> m_valueTweens;
        private List<TweenInfo> m_colorTweens;

        public Instance(Transform target)
        {
            m_target = target;
            // An Instance made for a null Transform is destroyed from the start and ignores every
            // Init call.
            m_destroyed = m_target == null;
            if (m_destroyed == false)
            {
                m_gameObject = m_target.gameObject;
            }
        }

        /// <summary>
        /// Read by the singleton's Update to decide when to drop this Instance.
        /// </summary>
        public bool Destroyed { get { return m_destroyed; } }

        /// <summary>
        /// Each slot Init first stops the tween already in the slot, which fires its onComplete if
        /// it had started. The new tween's start values are read in its constructor, which runs now
        /// and not on its first frame.
        /// </summary>
        public void InitMoveTo(
            Vector3 position,
            float time,
            float delay,
            bool ignoreTimeScale,
            Space space,
            AnimationCurve easeTypeCurve,
            AnimationCurve moveForwardCurve,
            AnimationCurve moveUpCurve,
            Action onStart = null,
            Action onUpdate = null,
            Action onComplete = null)
        {
            if (m_destroyed == true)
            {
                return;
            }

            // The slot is cleared before the old tween's onComplete runs.
            Stop(Type.MoveTo);

            // Stored without starting. Instance.Update starts it on the next frame it runs while
            // the GameObject is active.
            m_tweens[(int)Type.MoveTo] = new MoveToTween(
                m_target,
                position,
                time,
                delay,
                ignoreTimeScale,
                space,
                easeTypeCurve,
                moveForwardCurve,
                moveUpCurve,
                onStart,
                onUpdate,
                onComplete);
        }

        public void InitLookAt(
            Vector3 position,
            float time,
            float delay,
            bool ignoreTimeScale,
            AnimationCurve easeTypeCurve,
            Action onStart = null,
            Action onUpdate = null,
            Action onComplete = null)
        {
            if (m_destroyed == true)
            {
                return;
            }

            Stop(Type.LookAt);

            m_tweens[(int)Type.LookAt] = new LookAtTween(
                m_target,
                position,
                time,
                delay,
                ignoreTimeScale,
                easeTypeCurve,
                onStart,
                onUpdate,
                onComplete);
        }

        public void InitScaleTo(
            Vector3 scale,
            float time,
            float delay,
            bool ignoreTimeScale,
            AnimationCurve easeTypeCurve,
            Action onStart = null,
            Action onUpdate = null,
            Action onComplete = null)
        {
            if (m_destroyed == true)
            {
                return;
            }

            Stop(Type.ScaleTo);

            m_tweens[(int)Type.ScaleTo] = new ScaleToTween(
                 m_target,
                 scale,
                 time,
                 delay,
                 ignoreTimeScale,
                 easeTypeCurve,
                 onStart,
                 onUpdate,
                 onComplete);
        }

        /// <summary>
        /// Fetches the component of targetType, then replaces any value tween already running for
        /// the same member name. If the member path cannot be resolved, an error is logged, but the
        /// tween is kept and still runs its timing and callbacks without writing anything.
        /// </summary>
        public void InitValueTo(
            System.Type targetType,
            string memberName,
            float value,
            float time,
            float delay,
            bool ignoreTimeScale,
            AnimationCurve easeTypeCurve,
            Action onStart = null,
            Action onUpdate = null,
            Action onComplete = null)
        {
            if (m_destroyed == true)
            {
                return;
            }

            // GetComponent returns the first component of that type on the GameObject, which is
            // not always the component passed to ValueTo when there are several.
            var component = m_target.GetComponent(targetType);
            if (component == null)
            {
                return;
            }

            if (m_valueTweens == null)
            {
                m_valueTweens = new List<TweenInfo>();
            }

            TweenInfo tweenInfo = null;
            int index = 0;
            // Matched by member name only. The same path on two different components of one
            // GameObject therefore shares a single entry.
            for (index = 0; index < m_valueTweens.Count; index++)
            {
                if (m_valueTweens[index].MemberName == memberName)
                {
                    tweenInfo = m_valueTweens[index];
                    break;
                }
            }

            if (tweenInfo != null)
            {
                // Stops the previous tween on this member, firing its onComplete if it had
                // started, before the replacement reads the member's current value as its start.
                tweenInfo.Tween.Stop();
            }

            var valueToTween = new ValueToTween(component, targetType, value, memberName, time, delay, ignoreTimeScale, easeTypeCurve, onStart, onUpdate, onComplete);
            // The new tween has already read its start value from the member's current state in
            // its constructor.
            if (valueToTween.GetAndSetAccessorsCreated == false)
            {
                Debug.LogError(string.Format("Member '{0}' not found", memberName));
            }

            // Reusing the existing entry keeps its position in the list, so update order among
            // members stays the same.
            if (tweenInfo == null)
            {
                tweenInfo = new TweenInfo(component, memberName, valueToTween);
                m_valueTweens.Add(tweenInfo);
            }
            else
            {
                tweenInfo.Tween = valueToTween;
            }
        }

        /// <summary>
        /// Same flow as InitValueTo, but using the color list and ColorToTween.
        /// </summary>
        public void InitColorTo(
            System.Type targetType,
            string memberName,
            Color value,
            float time,
            float delay,
            bool ignoreTimeScale,
            AnimationCurve easeTypeCurve,
            Action onStart = null,
            Action onUpdate = null,
            Action onComplete = null)
        {
            if (m_destroyed == true)
            {
                return;
            }

            var component = m_target.GetComponent(targetType);
            if (component == null)
            {
                return;
            }

            if (m_colorTweens == null)
            {
                m_colorTweens = new List<TweenInfo>();
            }

            TweenInfo tweenInfo = null;
            int index = 0;
            for (index = 0; index < m_colorTweens.Count; index++)
            {
                if (m_colorTweens[index].MemberName == memberName)
                {
                    tweenInfo = m_colorTweens[index];
                    break;
                }
            }

            if (tweenInfo != null)
            {
                tweenInfo.Tween.Stop();
            }

            var colorToTween = new ColorToTween(component, targetType, value, memberName, time, delay, ignoreTimeScale, easeTypeCurve, onStart, onUpdate, onComplete);
            if (colorToTween.GetAndSetAccessorsCreated == false)
            {
                Debug.LogError(string.Format("Member '{0}' not found", memberName));
            }

            if (tweenInfo == null)
            {
                tweenInfo = new TweenInfo(component, memberName, colorToTween);
                m_colorTweens.Add(tweenInfo);
            }
            else
            {
                tweenInfo.Tween = colorToTween;
            }
        }

        /// <summary>
        /// For the list types, any entry counts. For slot types, any tween in the slot counts,
        /// including one waiting out its delay or not yet started.
        /// </summary>
        public bool IsPlaying(Type type)
        {
            if (type == Type.ValueTo)
            {
                return m_valueTweens != null && m_valueTweens.Count != 0;
            }
            else if (type == Type.ColorTo)
            {
                return m_colorTweens != null && m_colorTweens.Count != 0;
            }

            // Only MoveTo, LookAt and ScaleTo get this far.
            var tween = m_tweens[(int)type];
            return tween != null;
        }

        /// <summary>
        /// True if any type reports playing, checked in enum order.
        /// </summary>
        public bool IsPlaying()
        {
            foreach (Type type in TgTween.TypeValues)
            {
                if (IsPlaying(type) == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For the list types, every entry is stopped and then the whole list is cleared. For a
        /// slot type, the slot is cleared before Stop, so an onComplete that starts a new tween of
        /// the same type keeps it.
        /// </summary>
        public void Stop(Type type)
        {
            // If the list was never created, the call falls through to the slot branch, where the
            // ValueTo or ColorTo slot is always empty.
            if (type == Type.ValueTo &&
                m_valueTweens != null)
            {
                foreach (var tweenInfo in m_valueTweens)
                {
                    tweenInfo.Tween.Stop();
                }

                m_valueTweens.Clear();
            }
            else if (type == Type.ColorTo &&
                m_colorTweens != null)
            {
                foreach (var tweenInfo in m_colorTweens)
                {
                    tweenInfo.Tween.Stop();
                }

                m_colorTweens.Clear();
            }
            else
            {
                // Converts the enum value to a slot index in m_tweens.
                int index = (int)type;
                var tween = m_tweens[index];
                if (index < m_tweens.Length && tween != null)
                {
                    m_tweens[index] = null;
                    tween.Stop();
                }
            }
        }

        /// <summary>
        /// Stops value tweens on one component, or only the tween for one member if memberName is
        /// given. Matching entries stay in the list, and Stop fires onComplete for each one that
        /// had started.
        /// </summary>
        public void StopValue(Component component, string memberName = null)
        {
            if (component == null)
            {
                return;
            }

            // Compares the stored component reference, so a tween fetched from a different
            // component of the same type is not matched.
            foreach (var tweenInfo in m_valueTweens)
            {
                if (tweenInfo.Component == component)
                {
                    if (memberName == null || memberName == tweenInfo.MemberName)
                    {
                        tweenInfo.Tween.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Color counterpart of StopValue, with the same matching rules.
        /// </summary>
        public void StopColor(Component component, string memberName = null)
        {
            if (component == null)
            {
                return;
            }

            foreach (var tweenInfo in m_colorTweens)
            {
                if (tweenInfo.Component == component)
                {
                    if (memberName == null || memberName == tweenInfo.MemberName)
                    {
                        tweenInfo.Tween.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Clears and stops every slot, then stops and clears both lists.
        /// </summary>
        public void StopAll()
        {
            for (int i = 0; i < m_tweens.Length; ++i)
            {
                var tween = m_tweens[i];
                if (tween != null)
                {
                    m_tweens[i] = null;
                    tween.Stop();
                }
            }

            // The ValueTo and ColorTo slots are always empty, so the loop above skipped them, and
            // the lists are handled here.
            Stop(Type.ValueTo);
            Stop(Type.ColorTo);
        }

        /// <summary>
        /// Runs once per frame from the singleton. It updates value tweens, then color tweens, then
        /// slots in enum order, so a LookAt sees the position its MoveTo wrote in the same frame.
        /// </summary>
        public void Update()
        {
            if (m_destroyed == true)
            {
                return;
            }

            // A destroyed Transform only sets the flag. Its tweens are not stopped, so their
            // onComplete callbacks never fire.
            if (m_target == null)
            {
                m_destroyed = true;
                return;
            }

            // While the GameObject is inactive, nothing is started or updated. Time keeps passing
            // on the absolute start times, so a running tween jumps ahead when the object becomes
            // active again.
            if (m_gameObject.activeInHierarchy == true)
            {
                if (m_valueTweens != null)
                {
                    UpdateObjectMemberTweens(m_valueTweens);
                }

                if (m_colorTweens != null)
                {
                    UpdateObjectMemberTweens(m_colorTweens);
                }

                // Each tween is started on its first active frame, advanced, and, once done,
                // removed and then stopped.
                for (int i = 0; i < m_tweens.Length; ++i)
                {
                    ITween tween = m_tweens[i];
                    if (tween == null)
                    {
                        continue;
                    }

                    if (tween.IsRun == false)
                    {
                        tween.Start();
                    }

                    tween.Update();

                    if (tween.IsDone == true)
                    {
                        // Cleared before Stop, so an onComplete that starts a new tween of this
                        // type is not overwritten.
                        m_tweens[i] = null;
                        tween.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Advances one kind of tween with the same steps as Update, but without the destroyed or
        /// active checks.
        /// </summary>
        private void UpdateTween(Type type)
        {
            if (type == Type.ValueTo &&
                m_valueTweens != null)
            {
                UpdateObjectMemberTweens(m_valueTweens);
            }
            else if (type == Type.ColorTo &&
                m_colorTweens != null)
            {
                UpdateObjectMemberTweens(m_colorTweens);
            }
            else
            {
                ITween tween = m_tweens[(int)type];
                if (tween == null)
                {
                    return;
                }

                if (tween.IsRun == false)
                {
                    tween.Start();
                }

                tween.Update();

                if (tween.IsDone == true)
                {
                    m_tweens[(int)type] = null;
                    tween.Stop();
                }
            }
        }

        /// <summary>
        /// Starts, advances and removes finished member tweens. Each finished entry is removed
        /// before Stop runs its onComplete.
        /// </summary>
        private void UpdateObjectMemberTweens(List<TweenInfo> objectMemberTweens)
        {
            for (int i = 0; i < objectMemberTweens.Count; ++i)
            {
                ITween tween = objectMemberTweens[i].Tween;
                if (tween == null)
                {
                    // Decrementing i after RemoveAt makes the loop's increment land on the element
                    // that moved into this position.
                    objectMemberTweens.RemoveAt(i--);
                    continue;
                }

                if (tween.IsRun == false)
                {
                    tween.Start();
                }

                tween.Update();

                if (tween.IsDone == true)
                {
                    // Removed before Stop, so the entry is already gone when onComplete runs.
                    objectMemberTweens.RemoveAt(i--);
                    tween.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Tweens a Color member or a Material shader color. It reads the start color once at
    /// construction and interpolates each channel, including alpha, linearly toward the end color.
    /// </summary>
    class ColorToTween : Base
    {
        public bool GetAndSetAccessorsCreated { get; private set; }

        private Func<Color> m_getValue;
        private Action<Color> m_setValue;
        /// <summary>
        /// Stay white if the member path cannot be resolved. OnUpdate then writes nothing.
        /// </summary>
        private Color m_startValue = Color.white;
        private Color m_endValue = Color.white;

        public ColorToTween(
            Component target,
            System.Type targetType,
            Color value,
            string propertyName,
            float time,
            float delay,
            bool ignoreTimeScale,
            AnimationCurve easeTypeCurve,
            Action onStart,
            Action onUpdate,
            Action onComplete)
            : base(target.transform, time, delay, ignoreTimeScale, easeTypeCurve, onStart, onUpdate, onComplete)
        {
            GetAndSetAccessorsCreated = CreateGetAndSetAccessors(target, targetType, propertyName);
            if (GetAndSetAccessorsCreated == true)
            {
                // The start color is read now, when the tween is created, not on its first frame.
                m_startValue = m_getValue();
                m_endValue = value;
            }
        }

        protected override void OnUpdate(float currentTime, float easeTypeCurveValue)
        {
            if (GetAndSetAccessorsCreated == false)
            {
                return;
            }

            SetValue(easeTypeCurveValue);
        }

        /// <summary>
        /// Example: start (1,0,0,1), end (0,0,1,1), progress 0.25 gives (0.75,0,0.25,1).
        /// </summary>
        private void SetValue(float easeTypeCurveValue)
        {
            Color newValue = m_startValue;

            newValue.r += (m_endValue.r - m_startValue.r) * easeTypeCurveValue;
            newValue.g += (m_endValue.g - m_startValue.g) * easeTypeCurveValue;
            newValue.b += (m_endValue.b - m_startValue.b) * easeTypeCurveValue;
            newValue.a += (m_endValue.a - m_startValue.a) * easeTypeCurveValue;

            m_setValue(newValue);
        }

        /// <summary>
        /// Walks the dot-separated path one member at a time, from the component down. At each step
        /// before the last, it records the parent owner and a getter that re-reads the child from
        /// that parent; value-type write-back uses both. The last member must be exactly of type
        /// Color. A Material followed by exactly one more segment starting with '_' is handled as a
        /// shader property instead.
        /// </summary>
        private bool CreateGetAndSetAccessors(object target, System.Type targetType, string memberName)
        {
            var names = memberName.Split('.');
            if (names == null || names.Length == 0)
            {
                return false;
            }

            int index = 0;

            // type and valueOwner move one member deeper on each pass.
            System.Type type = targetType;
            object valueOwner = target;

            object prevValueOwner = null;
            Func<object> getValueOwner = null;

            MemberInfo memberInfo = null;
            MemberInfo prevMemberInfo = null;

            while (index < names.Length)
            {
                // The loop reads names[index] directly, so memberName is not read again after this
                // assignment.
                memberName = names[index];

                prevMemberInfo = memberInfo;
                memberInfo = GetMemberInfo(type, names[index]);

                if (memberInfo == null)
                {
                    return false;
                }

                // Each member is either the end of the path, where the accessors are built, or a
                // step that moves one level deeper.
                if (memberInfo.MemberType == MemberTypes.Field)
                {
                    var fieldInfo = memberInfo as FieldInfo;

                    if (index == names.Length - 1)
                    {
                        if (fieldInfo.FieldType != typeof(Color))
                        {
                            return false;
                        }

                        // Captures the owner as it was when the path was resolved. It is called
                        // once, for the start value.
                        m_getValue = () => (Color)fieldInfo.GetValue(valueOwner);
                        // For a value-type owner, the writer stores the changed copy back into the
                        // parent recorded on the previous step.
                        m_setValue = TgTween.GetSetAccessor<Color>(valueOwner, prevValueOwner, getValueOwner, fieldInfo, prevMemberInfo);

                        return true;
                    }
                    else
                    {
                        // The current owner becomes the parent of the next member.
                        prevValueOwner = valueOwner;
                        // Re-reads this member from its parent on demand. The field-path writer
                        // calls it on every frame.
                        getValueOwner = () => fieldInfo.GetValue(prevValueOwner);

                        valueOwner = fieldInfo.GetValue(prevValueOwner);
                        if (valueOwner == null)
                        {
                            return false;
                        }

                        type = fieldInfo.FieldType;
                    }
                }
                else if (memberInfo.MemberType == MemberTypes.Property)
                {
                    var propertyInfo = memberInfo as PropertyInfo;

                    if (index == names.Length - 1)
                    {
                        if (propertyInfo.PropertyType != typeof(Color))
                        {
                            return false;
                        }

                        m_getValue = () => (Color)propertyInfo.GetValue(valueOwner, null);
                        m_setValue = TgTween.GetSetAccessor<Color>(valueOwner, prevValueOwner, propertyInfo, prevMemberInfo);

                        return true;
                    }
                    else
                    {
                        prevValueOwner = valueOwner;
                        getValueOwner = () => propertyInfo.GetValue(prevValueOwner, null);

                        valueOwner = propertyInfo.GetValue(prevValueOwner, null);
                        if (valueOwner == null)
                        {
                            return false;
                        }

                        type = propertyInfo.PropertyType;
                    }
                }
                else
                {
                    return false;
                }

                // index now points at the next segment, so the check below looks at what follows
                // the member just entered.
                ++index;

                // Example: for a Renderer, "material._Color" enters the material property and sees
                // the final segment "_Color" starting with '_', so shader color access is used
                // instead of reflection.
                if (valueOwner is Material &&
                    index == names.Length - 1 &&
                    names[index][0] == '_')
                {
                    return SetMaterialDelegates(valueOwner as Material, names[index]);
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the shader property name directly, so any color property on the material's shader
        /// can be tweened by name.
        /// </summary>
        private bool SetMaterialDelegates(Material material, string propertyName)
        {
            if (material == null)
            {
                return false;
            }

            // Both delegates capture this one Material and read or write it by property name.
            m_getValue = () => material.GetColor(propertyName);
            m_setValue = (Color newValue) => material.SetColor(propertyName, newValue);

            return true;
        }
    }

    /// <summary>
    /// A tween tied to no scene object. Its target is the singleton's transform, so if that object
    /// is destroyed, Base's null-target check ends the tween. The base class is given a null update
    /// callback, and the two-argument delegate is called from OnUpdate instead.
    /// </summary>
    class CustomTween : Base
    {
        private OnUpdateDelegate m_onUpdate;

        public CustomTween(
            float time,
            float delay,
            bool ignoreTimeScale,
            AnimationCurve easeTypeCurve,
            Action onStart,
            OnUpdateDelegate onUpdate,
            Action onComplete)
            : base(s_singleton.transform, time, delay, ignoreTimeScale, easeTypeCurve, onStart, null, onComplete)
        {
            m_onUpdate = onUpdate;
        }

        /// <summary>
        /// Receives the elapsed time after the delay and the eased, clamped progress.
        /// </summary>
        protected override void OnUpdate(float currentTime, float easeTypeCurveValue)
        {
            if (m_onUpdate != null)
            {
                m_onUpdate(currentTime, easeTypeCurveValue);
            }
        }
    }

    /// <summary>
    /// Turns the target from its rotation at construction toward facing a fixed point. The end
    /// rotation is recomputed every frame from the target's current position, so a moving target
    /// keeps aiming at the point. Each Euler angle is interpolated separately, the short way
    /// around.
    /// </summary>
    class LookAtTween : Base
    {
        /// <summary>
        /// Captured once at construction. Every frame interpolates from this rotation, not from the
        /// previous frame's rotation.
        /// </summary>
        private Quaternion m_startRotation = Quaternion.identity;
        private Vector3 m_endPosition = Vector3.zero;

        public LookAtTween(
            Transform target,
            Vector3 position,
            float time,
            float delay,
            bool ignoreTimeScale,
            AnimationCurve easeTypeCurve,
            Action onStart,
            Action onUpdate,
            Action onComplete)
            : base(target, time, delay, ignoreTimeScale, easeTypeCurve, onStart, onUpdate, onComplete)
        {
            // Read when the tween is requested, not when it starts.
            m_startRotation = target.rotation;
            m_endPosition = position;
        }

        protected override void OnUpdate(float currentTime, float easeTypeCurveValue)
        {
            SetRotation(easeTypeCurveValue);
        }

        /// <summary>
        /// Builds the rotation for this frame from the stored start rotation and the current
        /// direction to the point.
        /// </summary>
        private void SetRotation(float easeTypeCurveValue)
        {
            // Uses the world position, so movement by another tween earlier in the same frame is
            // taken into account.
            var direction = m_endPosition - m_target.position;
            // When the target sits exactly on the point, no direction exists, and the frame leaves
            // the rotation unchanged.
            if (direction != Vector3.zero)
            {
                // Euler angles from Unity lie in 0..360, which the interpolation below relies on.
                var endRotation = Quaternion.LookRotation(direction).eulerAngles;
                var startRotation = m_startRotation.eulerAngles;

                startRotation.x = GetRotation(startRotation.x, endRotation.x, easeTypeCurveValue);
                startRotation.y = GetRotation(startRotation.y, endRotation.y, easeTypeCurveValue);
                startRotation.z = GetRotation(startRotation.z, endRotation.z, easeTypeCurveValue);

                m_target.rotation = Quaternion.Euler(startRotation);
            }
        }

        /// <summary>
        /// Moves from toward to by the eased share of the shorter arc, then wraps the result into
        /// 0..360. Example: from 10, to 350, progress 1: the arc is 340, which is over 180, so the
        /// step is -20, giving -10, which wraps to 350.
        /// </summary>
        private float GetRotation(float from, float to, float easeTypeCurveValue)
        {
            float rotation = from;

            // Equal angles skip both branches and return from unchanged.
            if (to > from)
            {
                rotation += to - from > 180.0f ? (to - from - 360.0f) * easeTypeCurveValue : (to - from) * easeTypeCurveValue;
            }
            else if (from > to)
            {
                rotation += from - to > 180.0f ? (to - from + 360.0f) * easeTypeCurveValue : (to - from) * easeTypeCurveValue;
            }

            // Only one wrap is needed, because the step is never more than 180 degrees.
            if (rotation < 0.0f)
            {
                rotation += 360.0f;
            }

            if (rotation > 360.0f)
            {
                rotation -= 360.0f;
            }

            return rotation;
        }
    }

    /// <summary>
    /// Moves the target along the straight line from its position at construction to the end point.
    /// Two offsets are added on top: one along a sideways direction and one along an up direction
    /// relative to the line of travel. Each offset equals the travel distance times its curve,
    /// evaluated at the eased progress.
    /// </summary>
    class MoveToTween : Base
    {
        /// <summary>
        /// A 270 degree turn about Y. Applied after a look rotation along the travel direction, it
        /// turns the frame's forward toward its left.
        /// </summary>
        private static readonly Quaternion s_rotation = Quaternion.Euler(0.0f, 270.0f, 0.0f);

        /// <summary>
        /// Straight-line distance from start to end. It scales both offset curves, so the offsets
        /// grow with the length of the move.
        /// </summary>
        private float m_distance = 0.0f;

        private Space m_space;
        private Vector3 m_startPosition = Vector3.zero;
        private Vector3 m_endPosition = Vector3.zero;

        private Vector3 m_forward = Vector3.forward;
        private Vector3 m_up = Vector3.up;

        private AnimationCurve m_moveForwardCurve;
        private AnimationCurve m_moveUpCurve;

        public MoveToTween(
            Transform target,
            Vector3 position,
            float time,
            float delay,
            bool ignoreTimeScale,
            Space space,
            AnimationCurve easeTypeCurve,
            AnimationCurve moveForwardCurve,
            AnimationCurve moveUpCurve,
            Action onStart,
            Action onUpdate,
            Action onComplete)
            : base(target, time, delay, ignoreTimeScale, easeTypeCurve, onStart, onUpdate, onComplete)
        {
            m_space = space;
            // Space.Self works in localPosition, so the start, the end and the offsets are all
            // relative to the parent.
            m_startPosition = space == Space.Self ? target.localPosition : target.position;
            m_endPosition = position;
            // Example: start (0,0,0), end (0,0,10) gives a distance of 10.
            m_distance = Vector3.Distance(m_startPosition, m_endPosition);
            // Null curves fall back to the shared zero curve, which adds no offset.
            m_moveForwardCurve = moveForwardCurve == null ? PathType.Linear : moveForwardCurve;
            m_moveUpCurve = moveUpCurve == null ? PathType.Linear : moveUpCurve;

            // The rotation is changed briefly below only to read direction vectors, and is
            // restored before the constructor returns.
            var oldRotation = m_target.rotation;

            // For travel along +Z, the look rotation is identity, so m_forward becomes (-1,0,0)
            // and m_up becomes (0,1,0). With no travel, the target's own axes are used, and the
            // offsets are zero anyway because the distance is 0.
            m_target.rotation = m_endPosition - m_startPosition == Vector3.zero ? target.rotation : Quaternion.LookRotation(m_endPosition - m_startPosition) * s_rotation;

            m_forward = m_target.forward;
            m_up = m_target.up;

            // Restores the rotation, so the target's facing is the same before and after
            // construction.
            m_target.rotation = oldRotation;
        }

        /// <summary>
        /// Nothing to set up on start, because every value was computed in the constructor.
        /// </summary>
        protected override void OnStart() { }
        /// <summary>
        /// Example: start (0,0,0), end (0,0,10), progress 0.5, up curve 0.2, forward curve 0: the
        /// result is (0,0,5) + (0,1,0)*10*0.2 = (0,2,5).
        /// </summary>
        protected override void OnUpdate(float currentTime, float easeTypeCurveValue)
        {
            // Both curves take the eased progress as input, not time, so they are read over 0..1
            // whatever the duration.
            var forwardValue = m_distance * m_moveForwardCurve.Evaluate(easeTypeCurveValue);
            var upValue = m_distance * m_moveUpCurve.Evaluate(easeTypeCurveValue);

            // The offset curves here need not be zero at the ends, so a curve with a non-zero end
            // value leaves the target off the end point.
            var position = m_startPosition + (m_endPosition - m_startPosition) * easeTypeCurveValue + m_forward * forwardValue + m_up * upValue;

            // Chooses the world or local position to match the space used for the start position.
            if (m_space == Space.World)
            {
                m_target.position = position;
            }
            else
            {
                m_target.localPosition = position;
            }
        }
        protected override void OnStop() { }
    }

    /// <summary>
    /// Tweens localScale linearly, from its value at construction to the given scale, on each axis
    /// separately.
    /// </summary>
    class ScaleToTween : Base
    {
        private Vector3 m_startScale = Vector3.one;
        private Vector3 m_endScale = Vector3.one;

        /// <summary>
        /// The start scale is read when the tween is requested, not on its first frame.
        /// </summary>
        public ScaleToTween(
            Transform target,
            Vector3 scale,
            float time,
            float delay,
            bool ignoreTimeScale,
            AnimationCurve easeTypeCurve,
            Action onStart,
            Action onUpdate,
            Action onComplete)
            : base(target, time, delay, ignoreTimeScale, easeTypeCurve, onStart, onUpdate, onComplete)
        {
            m_startScale = target.localScale;
            m_endScale = scale;
        }

        protected override void OnUpdate(float currentTime, float easeTypeCurveValue)
        {
            SetScale(easeTypeCurveValue);
        }

        /// <summary>
        /// Example: start (1,1,1), end (3,1,1), progress 0.5 gives (2,1,1).
        /// </summary>
        private void SetScale(float easeTypeCurveValue)
        {
            // Progress above 1 is capped here. Base already clamps it to 0..1 before calling
            // OnUpdate.
            if (easeTypeCurveValue > 1.0f)
            {
                easeTypeCurveValue = 1.0f;
            }

            Vector3 newScale = m_startScale;

            newScale.x += (m_endScale.x - m_startScale.x) * easeTypeCurveValue;
            newScale.y += (m_endScale.y - m_startScale.y) * easeTypeCurveValue;
            newScale.z += (m_endScale.z - m_startScale.z) * easeTypeCurveValue;

            m_target.localScale = newScale;
        }
    }

    /// <summary>
    /// Tweens a float member reached by a dotted path, or a Material shader float. The start value
    /// is read once at construction, and the value is interpolated linearly toward the end.
    /// </summary>
    class ValueToTween : Base
    {
        public bool GetAndSetAccessorsCreated { get; private set; }

        private float m_startValue;
        private float m_endValue;
        private Func<float> m_getValue;
        private Action<float> m_setValue;

        public ValueToTween(
            Component target,
            System.Type targetType,
            float value,
            string memberName,
            float time,
            float delay,
            bool ignoreTimeScale,
            AnimationCurve easeTypeCurve,
            Action onStart,
            Action onUpdate,
            Action onComplete
            ) : base(target.transform, time, delay, ignoreTimeScale, easeTypeCurve, onStart, onUpdate, onComplete)
        {
            // Resolves the path now, so the start value comes from the member's state when ValueTo
            // is called.
            GetAndSetAccessorsCreated = CreateGetAndSetAccessors(target, targetType, memberName);
            if (GetAndSetAccessorsCreated == true)
            {
                m_startValue = m_getValue();
                m_endValue = value;
            }
        }

        protected override void OnUpdate(float currentTime, float easeTypeCurveValue)
        {
            if (GetAndSetAccessorsCreated == false)
            {
                return;
            }

            SetValue(easeTypeCurveValue);
        }

        /// <summary>
        /// Writes the start value plus the eased share of the distance to the end value.
        /// </summary>
        private void SetValue(float easeTypeCurveValue)
        {
            // Example: start 2, end 10, progress 0.25 gives 2 + 8*0.25 = 4.
            float newValue = m_startValue + (m_endValue - m_startValue) * easeTypeCurveValue;

            m_setValue(newValue);
        }

        /// <summary>
        /// Same walk as the ColorToTween version, except that the last member must be exactly of
        /// type float. Example: "position.x" on a Transform goes through the position property into
        /// the x field of the Vector3.
        /// </summary>
        private bool CreateGetAndSetAccessors(object target, System.Type targetType, string memberName)
        {
            var names = memberName.Split('.');
            if (names == null || names.Length == 0)
            {
                return false;
            }

            int index = 0;

            System.Type type = targetType;
            object valueOwner = target;

            object prevValueOwner = null;
            Func<object> getValueOwner = null;

            MemberInfo memberInfo = null;
            MemberInfo prevMemberInfo = null;

            while (index < names.Length)
            {
                memberName = names[index];

                prevMemberInfo = memberInfo;
                memberInfo = GetMemberInfo(type, names[index]);

                if (memberInfo == null)
                {
                    return false;
                }

                if (memberInfo.MemberType == MemberTypes.Field)
                {
                    var fieldInfo = memberInfo as FieldInfo;

                    if (index == names.Length - 1)
                    {
                        if (fieldInfo.FieldType != typeof(float))
                        {
                            return false;
                        }

                        m_getValue = () => (float)fieldInfo.GetValue(valueOwner);
                        m_setValue = TgTween.GetSetAccessor<float>(valueOwner, prevValueOwner, getValueOwner, fieldInfo, prevMemberInfo);

                        return true;
                    }
                    else
                    {
                        prevValueOwner = valueOwner;
                        getValueOwner = () => fieldInfo.GetValue(prevValueOwner);

                        valueOwner = fieldInfo.GetValue(prevValueOwner);
                        if (valueOwner == null)
                        {
                            return false;
                        }

                        type = fieldInfo.FieldType;
                    }
                }
                else if (memberInfo.MemberType == MemberTypes.Property)
                {
                    var propertyInfo = memberInfo as PropertyInfo;

                    if (index == names.Length - 1)
                    {
                        if (propertyInfo.PropertyType != typeof(float))
                        {
                            return false;
                        }

                        m_getValue = () => (float)propertyInfo.GetValue(valueOwner, null);
                        m_setValue = TgTween.GetSetAccessor<float>(valueOwner, prevValueOwner, propertyInfo, prevMemberInfo);

                        return true;
                    }
                    else
                    {
                        prevValueOwner = valueOwner;
                        getValueOwner = () => propertyInfo.GetValue(prevValueOwner, null);

                        valueOwner = propertyInfo.GetValue(prevValueOwner, null);
                        if (valueOwner == null)
                        {
                            return false;
                        }

                        type = propertyInfo.PropertyType;
                    }
                }
                else
                {
                    return false;
                }

                ++index;

                // A Material followed by one remaining segment that starts with '_' is read and
                // written as a shader float by name.
                if (valueOwner is Material &&
                    index == names.Length - 1 &&
                    names[index][0] == '_')
                {
                    return SetMaterialDelegates(valueOwner as Material, names[index]);
                }
            }

            return false;
        }

        /// <summary>
        /// Reads and writes the named shader float on this one Material for the life of the tween.
        /// </summary>
        private bool SetMaterialDelegates(Material material, string memberName)
        {
            if (material == null)
            {
                return false;
            }

            m_getValue = () => material.GetFloat(memberName);
            m_setValue = (float newValue) => material.SetFloat(memberName, newValue);

            return true;
        }
    }
}
