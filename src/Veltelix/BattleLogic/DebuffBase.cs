/*
 * Lifetime logic common to all debuffs: a duration counted down by Tick, an Active flag that
 * pauses the countdown, and a merge rule for reapplying the same type. Subclasses supply the type,
 * the tick timing, the per-tick effect, and how to compare and merge with a newcomer.
 * DebuffManager drives these methods. It calls Tick for debuffs whose TickType matches the current
 * tick, removes any that return false or reach zero ticks, and calls Update when a type already
 * present is added. The static helpers map debuff types to array indices and to unit conditions.
 */
using UnityEngine;

namespace Veltelix.BattleLogic
{
    public abstract class DebuffBase : IDebuff
    {
        private int  m_duration     = 1;
        /// <summary>
        /// Remaining ticks: it starts equal to the duration and is reset to the new duration by
        /// Update.
        /// </summary>
        private int  m_ticksLeft    = 1;
        private bool m_active = true;

        public abstract DebuffType Type
        {
            get;
        }

        public abstract DebuffTickType TickType
        {
            get;
        }

        /// <summary>
        /// Every DebuffType value, in the order Enum.GetValues returns them; the array is public
        /// and writable, and GetIndexOf searches it.
        /// </summary>
        public static DebuffType[] Values = (DebuffType[])System.Enum.GetValues(typeof(DebuffType));
        public int Duration
        {
            get
            {
                return m_duration;
            }
        }

        public int TicksLeft
        {
            get
            {
                return m_ticksLeft;
            }
        }

        public bool Active
        {
            get
            {
                return m_active;
            }
            set
            {
                m_active = value;
            }
        }

        public DebuffBase(int duration)
        {
            // Negative durations are logged and clamped to 0; with any tick type other than None,
            // such a debuff returns false on its first Tick without acting.
            if (duration < 0)
            {
                Debug.LogError(string.Format("DebuffBase.Ctor() - Invalid duration = {0}", duration));
                duration = 0;
            }
            m_duration  = duration;
            m_ticksLeft = duration; 
        }

        public bool Tick(IUnit unit)
        {
            // A dead unit gets no effect, and the false result makes the manager drop the debuff.
            if (unit.IsDead == true)
            {
                Debug.LogError("DebuffBase.Tick() - Failed because unit is dead");
                return false;
            }

            // A None tick type keeps the debuff and never counts it down.
            if (TickType == DebuffTickType.None)
            {
                return true;
            }

            // Already exhausted, so false tells the caller to remove it.
            if (m_ticksLeft == 0)
            {
                return false;
            }

            // Inactive debuffs still return true but neither act nor count down, which pauses the
            // remaining duration. With duration 2 and active throughout, the first tick acts and
            // leaves 1 and the second acts and leaves 0, for two effects in all.
            if(Active == true)
            {
                OnTick(unit);
                m_ticksLeft--;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the newcomer replaced the current timing and values; false leaves this
        /// debuff unchanged.
        /// </summary>
        public bool Update(DebuffBase other)
        {
            if (other.Type != Type)
            {
                Debug.LogError(string.Format("DebuffBase.Update() - Invalid debuff type {0}. Expected: {1}", other.Type, Type));
                return false;
            }

            // The subclass judges the current debuff better, so the newcomer is discarded.
            if (IsCurrentBetter(other) == true)
            {
                return false;
            }

            // Both counters are reset from the newcomer's duration, not from its remaining ticks.
            m_duration  = other.m_duration;
            m_ticksLeft = m_duration;
            // The subclass copies its own fields after the base has reset the timing.
            OnUpdate(other);
            return true;
        }
        
        protected abstract void OnTick(IUnit unit);

        protected abstract void OnUpdate(DebuffBase other);

        protected abstract bool IsCurrentBetter(DebuffBase other);

        /// <summary>
        /// Linear search through Values; it returns -1 when the value is not found.
        /// </summary>
        public static int GetIndexOf(DebuffType buffType)
        {
            for (int i = 0; i < Values.Length; ++i)
            {
                if (Values[i] == buffType)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// DecreaseAttack maps to Weakness and DecreaseDefence to Curse; any type without a case
        /// throws NotImplementedException, so a new DebuffType needs a case here before it reaches
        /// this call.
        /// </summary>
        public static UnitCondition ToCondition(DebuffType debuffType)
        {
            switch (debuffType)
            {
                case DebuffType.Poison:
                    {
                        return UnitCondition.Poison;
                    }
                case DebuffType.Ignite:
                    {
                        return UnitCondition.Ignite;
                    }
                case DebuffType.Shock:
                    {
                        return UnitCondition.Shock;
                    }
                case DebuffType.DecreaseAttack:
                    {
                        return UnitCondition.Weakness;
                    }
                case DebuffType.DecreaseDefence:
                    {
                        return UnitCondition.Curse;
                    }
                case DebuffType.Stun:
                    {
                        return UnitCondition.Stun;
                    }
            }
            throw new System.NotImplementedException(string.Format("Case for {0} not implemented", debuffType));
        }
    }
}
