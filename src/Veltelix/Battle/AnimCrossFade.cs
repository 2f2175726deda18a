/*
 * Looks up per-animation playback settings from serialized lists, and returns fixed defaults
 * whenever an entry is missing. Each CrossFadeList holds one source animation's speed and action
 * delay, plus fade times keyed by the next animation.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Veltelix.Battle
{
    [System.Serializable]
    public class AnimCrossFade
    {
        public const float DEFAULT_FADE_LENGTH = 0.0f;
        public const float DEFAULT_SPEED = 1f;
        public const float DEFAULT_ACTION_DELAY = 0.0f;

        [System.Serializable]
        class CrossFadeTime
        {
            [SerializeField]
            private float m_time = 0.0f;
            [SerializeField]
            private string m_animation = string.Empty;

            public string AnimName { get { return m_animation; } }
            public float Time { get { return m_time; } }
        }

        [System.Serializable]
        public class CrossFadeList
        {
            [SerializeField]
            float m_actionDelay;
            [SerializeField]
            string m_animation = "???";
            [SerializeField]
            private float m_speed = DEFAULT_SPEED;
            [SerializeField]
            private List<CrossFadeTime> m_crossFadeTimes = new List<CrossFadeTime>();

            public CrossFadeList()
            {
            }

            public CrossFadeList(string animName)
            {
                m_animation = animName;
            }

            public string AnimName { get { return m_animation; } }

            public float Speed { get { return m_speed; } }

            public float ActionDelay { get { return m_actionDelay; } }

            /// <summary>
            /// Linear scan in which the first matching entry wins, so duplicate names after it are
            /// ignored; an unknown target gives DEFAULT_FADE_LENGTH, which is 0.
            /// </summary>
            public float GetFadeLength(string animName)
            {
                for (int i = 0; i < m_crossFadeTimes.Count; ++i)
                {
                    if (m_crossFadeTimes[i].AnimName == animName)
                    {
                        return m_crossFadeTimes[i].Time;
                    }
                }
                return DEFAULT_FADE_LENGTH;
            }
        }

        [SerializeField]
        private List<CrossFadeList> m_crossFades = new List<CrossFadeList>();

        public AnimCrossFade()
        {
        }


        /// <summary>
        /// Two-level lookup: the first list whose AnimName equals fromAnim decides the result. For
        /// example, if "run" lists "idle" at 0.2, then ("run", "idle") gives 0.2 and ("run",
        /// "jump") gives 0. The search stops at that list, so a later "run" entry is never
        /// consulted.
        /// </summary>
        public float GetFadeLength(string fromAnim, string toAnim)
        {
            for (int i = 0; i < m_crossFades.Count; ++i)
            {
                if (m_crossFades[i].AnimName == fromAnim)
                {
                    return m_crossFades[i].GetFadeLength(toAnim);
                }
            }
            return DEFAULT_FADE_LENGTH;
        }

        /// <summary>
        /// Returns 1 for animations with no entry, so unlisted clips play at normal speed.
        /// </summary>
        public float GetSpeed(string animName)
        {
            for (int i = 0; i < m_crossFades.Count; ++i)
            {
                if (m_crossFades[i].AnimName == animName)
                {
                    return m_crossFades[i].Speed;
                }
            }
            return DEFAULT_SPEED;
        }

        public float GetActionDelay(string animName)
        {
            for (int i = 0; i < m_crossFades.Count; ++i)
            {
                if (m_crossFades[i].AnimName == animName)
                {
                    return m_crossFades[i].ActionDelay;
                }
            }
            return DEFAULT_ACTION_DELAY;
        }
    }
}
