// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>What happens when a state's time runs past its clip.</summary>
    public enum WrapMode
    {
        /// <summary>Take the mode set higher up (the clip's, then the Animation's); in the end Once.</summary>
        Default = 0,
        /// <summary>Stop at the end and go back to the start.</summary>
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        /// <summary>Stay on the last frame, still playing.</summary>
        ClampForever = 8
    }

    /// <summary>Which other states Play and CrossFade stop.</summary>
    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    /// <summary>A call an animation makes on its object's scripts when its time passes the event's time.</summary>
    public sealed class AnimationEvent
    {
        public string functionName { get; set; }

        /// <summary>Seconds into the clip.</summary>
        public float time { get; set; }

        /// <summary>The state that played the clip, set when the event is sent.</summary>
        public AnimationState animationState { get; internal set; }

        internal AnimationEvent Copy()
        {
            return new AnimationEvent { functionName = functionName, time = time, animationState = animationState };
        }
    }

    /// <summary>
    /// An animation: its length in seconds, how it wraps, the events it calls and the objects it turns on and off. Clips come from the game's asset
    /// files; a host that builds a scene makes them with a name and a length.
    /// </summary>
    public sealed class AnimationClip : Object
    {
        readonly float m_length;
        List<AnimationEvent> m_events = new List<AnimationEvent>();

        /// <summary>The host's way of making a clip: the engine makes them from asset files.</summary>
        public AnimationClip(string name, float length)
        {
            this.name = name;
            m_length = length;
        }

        public float length
        {
            get { return m_length; }
        }

        public WrapMode wrapMode { get; set; }

        /// <summary>Samples per second the clip was made with.</summary>
        public float frameRate { get; set; } = 60f;

        /// <summary>Adds a copy of the event, kept in time order.</summary>
        public void AddEvent(AnimationEvent evt)
        {
            AnimationEvent copy = evt.Copy();
            int i = 0;
            while (i < m_events.Count && m_events[i].time <= copy.time)
                i++;
            m_events.Insert(i, copy);
        }

        internal List<AnimationEvent> Events
        {
            get { return m_events; }
        }

        /// <summary>
        /// Animates a property of the object at relativePath under the animated one (its own for ""). Nothing is drawn,
        /// so of the properties only an object's active state (GameObject "m_IsActive", on above 0.5) is applied.
        /// </summary>
        public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve)
        {
            m_curves.RemoveAll(c => c.Path == relativePath && c.Type == type && c.Property == propertyName);
            if (curve != null)
                m_curves.Add(new Binding { Path = relativePath, Type = type, Property = propertyName, Curve = curve });
        }

        /// <summary>Sets the animated objects' active states as the curves give them at a time of the clip.</summary>
        internal void ApplyCurves(Transform root, float time)
        {
            foreach (Binding b in m_curves)
            {
                Transform target = root;
                foreach (string name in string.IsNullOrEmpty(b.Path) ? new string[0] : b.Path.Split('/'))
                {
                    Transform child = null;
                    for (int i = 0; target != null && i < target.childCount && child == null; i++)
                        if (target.GetChild(i).name == name)
                            child = target.GetChild(i);
                    target = child;
                }
                if (target != null && b.Type == typeof(GameObject) && b.Property == "m_IsActive")
                    target.gameObject.SetActive(b.Curve.Evaluate(time) > 0.5f);
            }
        }

        class Binding
        {
            public string Path, Property;
            public System.Type Type;
            public AnimationCurve Curve;
        }

        readonly List<Binding> m_curves = new List<Binding>();
    }
}
