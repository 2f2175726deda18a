/*
 * Registry of one-shot callbacks keyed by ids that count up from 0 and restart at Reset.
 */
using System;
using System.Collections.Generic;

namespace Veltelix.Battle
{
    public static class AnimationCallbacks
    {
        public const int INVALID_ID = -1;
        static int m_abilityUsingId = 0;

        static Dictionary<int, Action> m_abilityUsingCallbacks = new Dictionary<int, Action>(10);

        /// <summary>
        /// Gives the id that the next AddAbilityUsing will assign, so read it before adding to
        /// learn the new callback's id.
        /// </summary>
        public static int NextAbilityUsingId { get { return m_abilityUsingId; } }

        public static void Reset()
        {
            m_abilityUsingId = 0;
            m_abilityUsingCallbacks.Clear();
        }

        public static void AddAbilityUsing(Action callback)
        {
            // Ids start at 0 and only increase, so INVALID_ID (-1) is never assigned here.
            m_abilityUsingCallbacks[m_abilityUsingId] = callback;
            ++m_abilityUsingId;
        }

        public static void AbilityUsing(int callbackId)
        {
            Action callback = null;
            if (!m_abilityUsingCallbacks.TryGetValue(callbackId, out callback))
            {
                UnityEngine.Debug.LogError($"Callback with id {callbackId} not exist");
                return;
            }
            // The callback runs before it is removed, so ContainsId still reports the id while it
            // runs; a second call with the same id logs an error.
            callback();
            m_abilityUsingCallbacks.Remove(callbackId);
        }

        public static bool ContainsId(int callbackId)
        {
            return m_abilityUsingCallbacks.ContainsKey(callbackId);
        }
    }
}
