// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A particle effect. Nothing is drawn: with the engine's frames the system waits its start delay, runs its
    /// duration (again and again if it loops), emits emissionRate particles a second while emission is on, and each
    /// particle lives startLifetime seconds. Play, Stop, Pause and Clear act on the systems under it too, unless told to act on this one alone.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        bool m_playing;
        bool m_paused;
        bool m_emitting;
        float m_delayLeft;
        float m_emitDebt;
        int m_lastStepFrame = -1;
        bool m_touched;
        List<float> m_ages = new List<float>();

        /// <summary>Seconds one run of the system lasts.</summary>
        public float duration { get; set; } = 5f;

        public bool loop { get; set; } = true;

        public float startDelay { get; set; }

        /// <summary>Seconds each particle lives.</summary>
        public float startLifetime { get; set; } = 5f;

        /// <summary>Rotation of new particles, in radians.</summary>
        public float startRotation { get; set; }

        /// <summary>Particles emitted per second.</summary>
        public float emissionRate { get; set; } = 10f;

        public bool enableEmission { get; set; } = true;

        public bool playOnAwake { get; set; } = true;

        /// <summary>Seconds into the current run.</summary>
        public float time { get; set; }

        public int particleCount
        {
            get { return m_ages.Count; }
        }

        public bool isStopped
        {
            get { return !m_playing && !m_paused; }
        }

        List<ParticleSystem> SelfAndChildren(bool withChildren = true)
        {
            if (!withChildren)
                return new List<ParticleSystem> { this };
            return new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>(true));
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in SelfAndChildren(withChildren))
            {
                p.m_touched = true;
                p.PlayOne();
            }
        }

        void PlayOne()
        {
            if (m_paused)
            {
                m_paused = false;
                m_playing = true;
                return;
            }
            if (m_playing)
                return;
            m_playing = true;
            m_emitting = true;
            time = 0f;
            m_delayLeft = startDelay;
            m_emitDebt = 0f;
        }

        /// <summary>Stops emitting; the particles out there live their lives out.</summary>
        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem p in SelfAndChildren(withChildren))
            {
                p.m_touched = true;
                p.m_playing = false;
                p.m_paused = false;
                p.m_emitting = false;
                p.time = 0f;
            }
        }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem p in SelfAndChildren(withChildren))
            {
                p.m_touched = true;
                if (!p.m_playing)
                    continue;
                p.m_playing = false;
                p.m_paused = true;
            }
        }

        /// <summary>Removes every particle.</summary>
        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem p in SelfAndChildren(withChildren))
                p.m_ages.Clear();
        }

        void Step(float deltaTime)
        {
            bool cameAlive = PartsFrame.CameAlive(ref m_lastStepFrame);
            if (cameAlive && !m_touched && playOnAwake && !m_playing && !m_paused)
                PlayOne();
            m_touched = false;
            if (m_paused)
                return;
            for (int i = m_ages.Count - 1; i >= 0; i--)
            {
                m_ages[i] += deltaTime;
                if (m_ages[i] >= startLifetime)
                    m_ages.RemoveAt(i);
            }
            if (!m_playing)
                return;
            float run = deltaTime;
            if (m_delayLeft > 0f)
            {
                float used = System.Math.Min(m_delayLeft, run);
                m_delayLeft -= used;
                run -= used;
            }
            if (run <= 0f)
                return;
            if (m_emitting)
            {
                float emitTime = loop ? run : System.Math.Max(0f, System.Math.Min(run, duration - time));
                if (enableEmission)
                {
                    m_emitDebt += emitTime * emissionRate;
                    while (m_emitDebt >= 1f)
                    {
                        m_emitDebt -= 1f;
                        m_ages.Add(0f);
                    }
                }
            }
            time += run;
            if (time < duration)
                return;
            if (loop && duration > 0f)
                time %= duration;
            else
            {
                time = duration;
                m_emitting = false;
                if (m_ages.Count == 0)
                    m_playing = false;
            }
        }

        /// <summary>The engine's frame step for every particle system of an active object.</summary>
        internal static void StepAll(float deltaTime)
        {
            foreach (ParticleSystem p in Object.FindObjectsOfType<ParticleSystem>())
                if (p)
                    p.Step(deltaTime);
        }
    }
}
