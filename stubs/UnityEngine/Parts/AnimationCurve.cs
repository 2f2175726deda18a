// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A key of a curve: a value at a time, with the slopes coming in and going out.</summary>
    public struct Keyframe
    {
        float m_time;
        float m_value;
        float m_inTangent;
        float m_outTangent;
        int m_tangentMode;

        public Keyframe(float time, float value)
            : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_time = time;
            m_value = value;
            m_inTangent = inTangent;
            m_outTangent = outTangent;
            m_tangentMode = 0;
        }

        public float time
        {
            get { return m_time; }
            set { m_time = value; }
        }

        public float value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public float inTangent
        {
            get { return m_inTangent; }
            set { m_inTangent = value; }
        }

        public float outTangent
        {
            get { return m_outTangent; }
            set { m_outTangent = value; }
        }

        /// <summary>How the editor makes the tangents; kept with the key.</summary>
        public int tangentMode
        {
            get { return m_tangentMode; }
            set { m_tangentMode = value; }
        }
    }

    /// <summary>
    /// A curve through keys ordered by time. Between two keys it is the cubic Hermite spline of their values and
    /// tangents; before the first key and after the last it holds their values.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        // Serialized as the engine keeps a curve: an asset file gives its keys in time order.
        [SerializeField]
        Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
        }

        public AnimationCurve()
            : this(new Keyframe[0])
        {
        }

        /// <summary>A copy of the keys; setting them replaces all.</summary>
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_keys.Clone(); }
            set
            {
                m_keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>The number of keys.</summary>
        public int length
        {
            get { return m_keys.Length; }
        }

        public Keyframe this[int index]
        {
            get { return m_keys[index]; }
        }

        /// <summary>Adds a key in time order; answers its index, or -1 if a key already stands at that time.</summary>
        public int AddKey(Keyframe key)
        {
            List<Keyframe> list = new List<Keyframe>(m_keys);
            int index = 0;
            while (index < list.Count && list[index].time < key.time)
                index++;
            if (index < list.Count && list[index].time == key.time)
                return -1;
            list.Insert(index, key);
            m_keys = list.ToArray();
            return index;
        }

        /// <summary>Replaces the key at index with another (which may stand at another time); answers its new index.</summary>
        public int MoveKey(int index, Keyframe key)
        {
            if (index < 0 || index >= m_keys.Length)
                throw new ArgumentOutOfRangeException("index");
            List<Keyframe> list = new List<Keyframe>(m_keys);
            list.RemoveAt(index);
            int at = 0;
            while (at < list.Count && list[at].time < key.time)
                at++;
            list.Insert(at, key);
            m_keys = list.ToArray();
            return at;
        }

        /// <summary>The curve's value at a time.</summary>
        public float Evaluate(float time)
        {
            int n = m_keys.Length;
            if (n == 0)
                return 0f;
            if (n == 1 || time <= m_keys[0].time)
                return m_keys[0].value;
            if (time >= m_keys[n - 1].time)
                return m_keys[n - 1].value;
            int i = 1;
            while (m_keys[i].time < time)
                i++;
            Keyframe k0 = m_keys[i - 1], k1 = m_keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
                return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
                return k0.value;
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}
