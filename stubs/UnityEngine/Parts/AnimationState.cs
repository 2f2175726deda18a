// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.

namespace UnityEngine
{
    /// <summary>
    /// One clip on an Animation, or a part of it (AddClip with frames): where its time stands, how fast it runs,
    /// how much it weighs and whether it plays.
    /// </summary>
    public sealed class AnimationState
    {
        internal Animation m_animation;
        internal float m_start;
        internal float m_length;
        internal float m_targetWeight;
        internal float m_fadeSpeed;
        internal bool m_stopWhenFaded;
        internal bool m_justStarted;
        internal bool m_removed;

        internal AnimationState(Animation animation, AnimationClip clip, string name, float start, float length)
        {
            m_animation = animation;
            this.clip = clip;
            this.name = name;
            m_start = start;
            m_length = length;
            wrapMode = clip.wrapMode;
            speed = 1f;
        }

        internal AnimationState CopyFor(Animation animation)
        {
            AnimationState s = (AnimationState)MemberwiseClone();
            s.m_animation = animation;
            return s;
        }

        /// <summary>True while the state is still on a live Animation.</summary>
        public static implicit operator bool(AnimationState state)
        {
            return !ReferenceEquals(state, null) && !state.m_removed && state.m_animation;
        }

        public AnimationClip clip { get; private set; }

        public string name { get; set; }

        /// <summary>Seconds since the state started (it grows past the length when looping).</summary>
        public float time { get; set; }

        public float length
        {
            get { return m_length; }
        }

        /// <summary>Time as a part of the length: 1 is one whole play.</summary>
        public float normalizedTime
        {
            get { return m_length > 0f ? time / m_length : 0f; }
            set { time = value * m_length; }
        }

        public float speed { get; set; }

        public float weight { get; set; }

        public WrapMode wrapMode { get; set; }

        public int layer { get; set; }

        bool m_enabled;

        /// <summary>Whether the state plays; a state that starts gets its events from its time on.</summary>
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (value && !m_enabled)
                    m_justStarted = true;
                m_enabled = value;
            }
        }

        /// <summary>The mode in force: the state's, else its clip's, else its Animation's, else Once.</summary>
        internal WrapMode EffectiveWrapMode
        {
            get
            {
                if (wrapMode != WrapMode.Default)
                    return wrapMode;
                if (clip != null && clip.wrapMode != WrapMode.Default)
                    return clip.wrapMode;
                if (m_animation != null && m_animation.wrapMode != WrapMode.Default)
                    return m_animation.wrapMode;
                return WrapMode.Once;
            }
        }

        internal void Stop()
        {
            m_enabled = false;
            time = 0f;
            weight = 0f;
            m_fadeSpeed = 0f;
            m_stopWhenFaded = false;
        }

        internal void FadeTo(float target, float fadeLength, bool stopWhenFaded)
        {
            m_targetWeight = target;
            m_stopWhenFaded = stopWhenFaded;
            if (fadeLength <= 0f)
            {
                weight = target;
                m_fadeSpeed = 0f;
                if (stopWhenFaded && target <= 0f)
                    Stop();
                return;
            }
            m_fadeSpeed = (target - weight) / fadeLength;
        }

        /// <summary>Moves the state on by a frame: fades its weight, advances its time, sends the events it passes, sets what its curves animate and wraps.</summary>
        internal void Step(float deltaTime)
        {
            if (m_fadeSpeed != 0f)
            {
                weight += m_fadeSpeed * deltaTime;
                if ((m_fadeSpeed > 0f && weight >= m_targetWeight) || (m_fadeSpeed < 0f && weight <= m_targetWeight))
                {
                    weight = m_targetWeight;
                    m_fadeSpeed = 0f;
                    if (m_stopWhenFaded && m_targetWeight <= 0f)
                    {
                        Stop();
                        return;
                    }
                }
            }
            float previous = time;
            bool fromStart = m_justStarted;
            m_justStarted = false;
            time += deltaTime * speed;
            WrapMode mode = EffectiveWrapMode;
            SendEvents(previous, time, fromStart, mode);
            if (!m_enabled)
                return;
            if (mode == WrapMode.ClampForever)
            {
                if (time > m_length)
                    time = m_length;
                if (time < 0f)
                    time = 0f;
            }
            ApplyCurves(mode);
            if (mode != WrapMode.ClampForever && mode != WrapMode.Loop && mode != WrapMode.PingPong)
            {
                if ((speed >= 0f && time >= m_length) || (speed < 0f && time <= 0f))
                    Stop();
            }
        }

        /// <summary>Sets what the clip's curves animate, at the state's time in the clip (wrapped for a loop).</summary>
        internal void ApplyCurves(WrapMode mode)
        {
            if (clip != null)
                clip.ApplyCurves(m_animation.transform, m_start + (mode == WrapMode.Loop && m_length > 0f ? time % m_length : System.Math.Min(System.Math.Max(time, 0f), m_length)));
        }

        /// <summary>The clip's events whose times lie between the two state times (both ends for a fresh start).</summary>
        void SendEvents(float from, float to, bool fromStart, WrapMode mode)
        {
            if (clip == null || clip.Events.Count == 0 || from == to)
                return;
            float lo = from < to ? from : to, hi = from < to ? to : from;
            bool cycles = (mode == WrapMode.Loop || mode == WrapMode.PingPong) && m_length > 0f;
            int first = cycles ? (int)System.Math.Floor(lo / m_length) : 0;
            int last = cycles ? (int)System.Math.Floor(hi / m_length) : 0;
            for (int k = first; k <= last; k++)
            {
                foreach (AnimationEvent e in clip.Events.ToArray())
                {
                    float local = e.time - m_start;
                    if (local < 0f || local > m_length)
                        continue;
                    if (mode == WrapMode.PingPong && (k & 1) != 0)
                        local = m_length - local;
                    float at = k * m_length + local;
                    bool inside = at > lo && at <= hi;
                    if (!inside && fromStart && at == from)
                        inside = true;
                    if (!inside)
                        continue;
                    AnimationEvent sent = e.Copy();
                    sent.animationState = this;
                    m_animation.SendEvent(sent);
                    if (!m_enabled)
                        return;
                }
            }
        }
    }
}
