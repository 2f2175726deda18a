/*
 * Provides type-tagged storage for triggers and the generic helper both wrappers use to turn a tag
 * into a concrete class. TClass<T> serializes any object with Spark and deserializes bytes into a
 * T. TriggerWrapper keeps a TriggerType tag and the trigger's serialized bytes. Its Trigger
 * property deserializes a fresh object on each read and re-serializes on write, which is how
 * LogicInstance stores event progress.
 */
using System;
using UnityEngine;
using Ether;
using Ether.Events;

namespace Logic
{
    /// <summary>
    /// Create builds a default T; Deserialize always asks Spark for a T, whatever object was
    /// serialized.
    /// </summary>
    internal class TClass<T> : IClass where T : class, new()
    {
        public object Create()
        {
            return new T();
        }

        public byte[] Serialize(object o)
        {
            return Spark.Serialize(o); 
        }

        public object Deserialize(byte[] b)
        {
            return Spark.Deserialize<T>(b);
        }
    }


    [Serializable]
    public class TriggerWrapper
    {
        [SerializeField]
        [Spark.Member(1)]
        private TriggerType m_type;
        [SerializeField]
        [Spark.Member(2)]
        private byte[] m_serialized;

        /// <summary>
        /// Unlisted tags fall back to TriggerBase rather than null, so such a trigger deserializes
        /// as a plain TriggerBase whose onEvent does nothing.
        /// </summary>
        private IClass GetGenericWrapper()
        {
            switch (m_type)
            {
                case TriggerType.battle_briefing_enter:
                    return new TClass<TriggeredByEvent<BattleBriefingEnterEvent>>();
                case TriggerType.battle_briefing_deck:
                    return new TClass<BattleBriefingDeckTrigger>();
                case TriggerType.battle_fight_phase_auto:
                    return new TClass<BattleFightPhaseAutoTrigger>();
            }
            return new TClass<TriggerBase>();
        }
		public TriggerType Type
		{
			get { return m_type; }
            private set { m_type = value; }
        }
        public TriggerBase Trigger
        {
            // Null for an invalid tag or when no bytes are stored yet.
            get { return m_type == TriggerType.invalid || m_serialized == null ? null : GetGenericWrapper().Deserialize(m_serialized) as TriggerBase; }
            // Ignored when the type is invalid, so such a wrapper never holds any state.
            set { if (m_type != TriggerType.invalid) { m_serialized = GetGenericWrapper().Serialize(value); } }
        }

        /// <summary>
        /// The same deep copy as ActionWrapper.GetCopy: a fresh byte array, so per-instance trigger
        /// progress does not leak back into the LogicData template.
        /// </summary>
        public TriggerWrapper GetCopy()
        {
            TriggerWrapper copy = new TriggerWrapper();
            copy.m_type = Type;
            if (m_serialized == null)
            {
                copy.m_serialized = null;
            }
            else
            {
                copy.m_serialized = new byte[this.m_serialized.Length];
                System.Array.Copy(this.m_serialized, copy.m_serialized, this.m_serialized.Length);
            }
            return copy;
        }
    }
}
