// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Plays clips on an object. Nothing moves: each clip has a state whose time runs with the engine's frames
    /// (Step), fades in and out, wraps, stops at the end of a Once clip and sends the clip's events to the object's
    /// scripts as its time passes them.
    /// </summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> m_states = new List<AnimationState>();
        List<QueuedPlay> m_queue = new List<QueuedPlay>();
        List<KeyValuePair<string, float>> m_lastSample = new List<KeyValuePair<string, float>>();
        int m_lastStepFrame = -1;
        bool m_touched;

        struct QueuedPlay
        {
            public string name;
            public bool crossFade;
            public float fadeLength;
        }

        /// <summary>The default clip: Play() plays it, and the object plays it when it comes alive if playAutomatically is set.</summary>
        public AnimationClip clip { get; set; }

        public bool playAutomatically { get; set; } = true;

        /// <summary>The wrap mode of states whose own and clip's mode is Default.</summary>
        public WrapMode wrapMode { get; set; }

        /// <summary>The states, each bound to this Animation (a copied component gets copies of the states).</summary>
        List<AnimationState> States
        {
            get
            {
                for (int i = 0; i < m_states.Count; i++)
                    if (!ReferenceEquals(m_states[i].m_animation, this))
                        m_states[i] = m_states[i].CopyFor(this);
                return m_states;
            }
        }

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in States)
                    if (s.name == name)
                        return s;
                return null;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return new List<AnimationState>(States).GetEnumerator();
        }

        public int GetClipCount()
        {
            return States.Count;
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in States)
                    if (s.enabled)
                        return true;
                return false;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.enabled;
        }

        // --- clips ------------------------------------------------------------------------------

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                Debug.LogError("AddClip: the clip is null.");
                return;
            }
            AddState(new AnimationState(this, clip, newName, 0f, clip.length));
        }

        /// <summary>Adds the part of a clip between two frames (at the clip's frame rate) as a state of its own.</summary>
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame)
        {
            if (clip == null)
            {
                Debug.LogError("AddClip: the clip is null.");
                return;
            }
            float rate = clip.frameRate > 0f ? clip.frameRate : 1f;
            float start = firstFrame / rate;
            float end = lastFrame / rate;
            AddState(new AnimationState(this, clip, newName, start, end > start ? end - start : 0f));
        }

        void AddState(AnimationState state)
        {
            List<AnimationState> states = States;
            for (int i = 0; i < states.Count; i++)
            {
                if (states[i].name == state.name)
                {
                    states[i].m_removed = true;
                    states[i] = state;
                    return;
                }
            }
            states.Add(state);
        }

        public void RemoveClip(AnimationClip clip)
        {
            RemoveStates(s => s.clip == clip);
        }

        public void RemoveClip(string clipName)
        {
            RemoveStates(s => s.name == clipName);
        }

        void RemoveStates(System.Predicate<AnimationState> which)
        {
            List<AnimationState> states = States;
            foreach (AnimationState s in states.FindAll(which))
            {
                s.m_removed = true;
                states.Remove(s);
            }
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = this[name];
            return s == null ? null : s.clip;
        }

        // --- playing ----------------------------------------------------------------------------

        AnimationState Find(string name, string what)
        {
            AnimationState s = this[name];
            if (s == null)
                Debug.LogError("The animation state " + name + " could not be " + what + " because it couldn't be found!", this);
            return s;
        }

        /// <summary>The state of the default clip (added if it is not on the list yet).</summary>
        AnimationState DefaultState()
        {
            if (clip == null)
                return null;
            foreach (AnimationState s in States)
                if (s.clip == clip && s.name == clip.name)
                    return s;
            AddClip(clip, clip.name);
            return this[clip.name];
        }

        public bool Play()
        {
            AnimationState s = DefaultState();
            if (s == null)
                return false;
            return Play(s.name, PlayMode.StopSameLayer);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        /// <summary>Plays the state at full weight from where its time stands, stopping the others of its layer (or all).</summary>
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState target = Find(animation, "played");
            if (target == null)
                return false;
            m_touched = true;
            foreach (AnimationState s in States)
                if (s != target && (mode == PlayMode.StopAll || s.layer == target.layer))
                    s.Stop();
            target.enabled = true;
            target.weight = 1f;
            target.m_fadeSpeed = 0f;
            target.m_stopWhenFaded = false;
            return true;
        }

        public void CrossFade(string animation, float fadeLength)
        {
            CrossFade(animation, fadeLength, PlayMode.StopSameLayer);
        }

        /// <summary>Fades the state in over fadeLength seconds while the others of its layer (or all) fade out and stop.</summary>
        void CrossFade(string animation, float fadeLength, PlayMode mode)
        {
            AnimationState target = Find(animation, "cross-faded");
            if (target == null)
                return;
            m_touched = true;
            foreach (AnimationState s in States)
                if (s != target && s.enabled && (mode == PlayMode.StopAll || s.layer == target.layer))
                    s.FadeTo(0f, fadeLength, true);
            if (!target.enabled)
                target.weight = 0f;
            target.enabled = true;
            target.FadeTo(1f, fadeLength, false);
        }

        /// <summary>Plays the state once the states playing now have finished.</summary>
        public AnimationState PlayQueued(string animation)
        {
            return Queue(animation, false, 0f);
        }

        /// <summary>Cross-fades to the state once the states playing now are within the fade of their end.</summary>
        public AnimationState CrossFadeQueued(string animation)
        {
            return Queue(animation, true, 0.3f);
        }

        AnimationState Queue(string animation, bool crossFade, float fadeLength)
        {
            AnimationState target = Find(animation, "queued");
            if (target == null)
                return null;
            m_touched = true;
            m_queue.Add(new QueuedPlay { name = animation, crossFade = crossFade, fadeLength = fadeLength });
            StartQueued();
            return target;
        }

        void StartQueued()
        {
            while (m_queue.Count > 0)
            {
                QueuedPlay next = m_queue[0];
                bool ready = true;
                foreach (AnimationState s in States)
                {
                    if (!s.enabled || s.EffectiveWrapMode == WrapMode.Loop || s.EffectiveWrapMode == WrapMode.PingPong)
                        continue;
                    float left = s.length - s.time;
                    if (!next.crossFade || left > next.fadeLength)
                        ready = false;
                }
                if (!ready)
                    return;
                m_queue.RemoveAt(0);
                AnimationState target = this[next.name];
                if (target == null)
                    continue;
                target.time = 0f;
                if (next.crossFade)
                    CrossFade(next.name, next.fadeLength);
                else
                    Play(next.name);
                return;
            }
        }

        public void Stop()
        {
            m_touched = true;
            m_queue.Clear();
            foreach (AnimationState s in States)
                s.Stop();
        }

        public void Stop(string name)
        {
            m_touched = true;
            AnimationState s = this[name];
            if (s != null)
                s.Stop();
        }

        public void Rewind()
        {
            foreach (AnimationState s in States)
                s.time = 0f;
        }

        public void Rewind(string name)
        {
            AnimationState s = this[name];
            if (s != null)
                s.time = 0f;
        }

        /// <summary>
        /// Takes the pose of the playing states at their times now, their clips' curves applied; the pose (state names and
        /// times) is kept as the last sample.
        /// </summary>
        public void Sample()
        {
            m_lastSample.Clear();
            foreach (AnimationState s in States)
                if (s.enabled && s.weight > 0f)
                {
                    m_lastSample.Add(new KeyValuePair<string, float>(s.name, s.time));
                    s.ApplyCurves(s.EffectiveWrapMode);
                }
        }

        // --- the frame --------------------------------------------------------------------------

        internal void SendEvent(AnimationEvent evt)
        {
            if (string.IsNullOrEmpty(evt.functionName))
                return;
            if (!Messages.Send(gameObject, evt.functionName, evt))
                Debug.LogError("AnimationEvent '" + evt.functionName + "' on animation '" + evt.animationState.name + "' has no receiver! Are you missing a component?", this);
        }

        /// <summary>
        /// One frame of this Animation: one that came alive since the last frame plays its default clip if set to (unless
        /// the scripts have played or stopped it since), then its states run.
        /// </summary>
        void Step(float deltaTime)
        {
            bool cameAlive = PartsFrame.CameAlive(ref m_lastStepFrame);
            if (cameAlive && !m_touched && playAutomatically && clip != null && !isPlaying)
                Play();
            m_touched = false;
            foreach (AnimationState s in States.ToArray())
            {
                if (!s.enabled || !this || !gameObject.activeInHierarchy)
                    continue;
                s.Step(deltaTime);
            }
            StartQueued();
        }

        /// <summary>The engine's frame step for every enabled Animation of an active object.</summary>
        internal static void StepAll(float deltaTime)
        {
            foreach (Animation a in Object.FindObjectsOfType<Animation>())
                if (a && a.enabled)
                    a.Step(deltaTime);
        }
    }
}
