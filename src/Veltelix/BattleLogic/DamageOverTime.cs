/*
 * Shared base for debuffs that damage their unit once per DecisionEnd tick. Each tick builds a
 * Damage with no caster and ability type Auto, puts the stored amount in the Normal element and
 * applies it to the unit. Subclasses only name their DebuffType. Reapplying the same type always
 * overwrites the amount and the duration with the newcomer's, because IsCurrentBetter never keeps
 * the current one.
 */
using UnityEngine;

namespace Veltelix.BattleLogic
{
    public abstract class DamageOverTime : DebuffBase
    {
        /// <summary>
        /// The initial 10 is always overwritten by the constructor.
        /// </summary>
        private int m_value = 10;

        public override DebuffTickType TickType
        {
            get
            {
                return DebuffTickType.DecisionEnd;
            }
        }

        public int Value
        {
            get
            {
                return m_value;
            }
        }

        public DamageOverTime(int value, int duration) : base(duration)
        {
            // Negative amounts are logged and clamped rather than rejected: value -5 yields a
            // debuff that deals 0 per tick.
            if (value < 0)
            {
                Debug.LogError(string.Format("DamageOverTime.Ctor() - Invalid value = {0}", value));
                value = 0;
            }
            m_value = value;
        }

        protected override void OnTick(IUnit unit)
        {
            Damage damage = new Damage(target: unit, caster: null, 
                                       abilityType: AbilityType.Auto);
            damage[UnitElement.Normal] = m_value;
            unit.Damage(damage);
        }

        protected override void OnUpdate(DebuffBase other)
        {
            // DebuffBase.Update calls this only after checking that the Type values match.
            DamageOverTime sdebuff = (DamageOverTime)other;
            m_value = sdebuff.m_value;
        }

        /// <summary>
        /// Returning false makes every reapplication win: Poison at 10 per tick with 1 tick left,
        /// reapplied as Poison(5, 3), becomes 5 per tick with 3 ticks left.
        /// </summary>
        protected override bool IsCurrentBetter(DebuffBase other)
        {
            return false;
        }
    }
}
