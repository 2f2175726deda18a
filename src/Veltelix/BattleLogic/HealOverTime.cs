/*
 * Buff that heals its unit once per DecisionEnd tick by the stored amount, through a HealInfo with
 * no caster and ability type Auto. Counting down and removal happen in BuffBase and BuffManager.
 * IsCurrentBetter always returns false, and OnUpdate copies the newcomer's amount.
 */
using UnityEngine;

namespace Veltelix.BattleLogic
{
    public class HealOverTime : BuffBase
    {
        /// <summary>
        /// The constructor always overwrites this initial 10.
        /// </summary>
        private int m_value = 10;

        public override BuffType Type
        {
            get
            {
                return BuffType.HealOverTime;
            }
        }

        public override BuffTickType TickType
        {
            get
            {
                return BuffTickType.DecisionEnd;
            }
        }

        public int Value
        {
            get
            {
                return m_value;
            }
        }

        public HealOverTime(int value, int duration) : base(duration)
        {
            // Negative amounts are logged and clamped, so value -3 heals 0 per tick.
            if (value < 0)
            {
                Debug.LogError(string.Format("HealOverTime.Ctor() - Invalid value = {0}", value));
                value = 0;
            }
            m_value = value;
        }

        /// <summary>
        /// The heal is built fresh on every tick, so a changed m_value takes effect on the next
        /// tick.
        /// </summary>
        protected override void OnTick(IUnit unit)
        {
            HealInfo healInfo = new HealInfo(target: unit, caster: null, 
                                                 abilityType: AbilityType.Auto);
            healInfo.Value = m_value;
            unit.Heal(healInfo);
        }

        protected override void OnUpdate(BuffBase other)
        {
            HealOverTime sbuff = (HealOverTime)other;
            // Reapplying takes the newcomer's amount: heal 10 reapplied as HealOverTime(4, 2)
            // heals 4 from then on.
            m_value = sbuff.m_value;
        }

        /// <summary>
        /// Never keeps the current buff over a newcomer.
        /// </summary>
        protected override bool IsCurrentBetter(BuffBase other)
        {
            return false;
        }
    }
}
