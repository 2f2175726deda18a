/*
 * Debuff with an amount read through Value and no per-tick effect; DecisionEnd ticks only count
 * its duration down. Value reads 0 while inactive. Reapplying replaces the amount and the duration
 * with the newcomer's, and ToCondition maps this type to Curse.
 */
using UnityEngine;

namespace Veltelix.BattleLogic
{
    public class DecreaseDefence : DebuffBase
    {
        /// <summary>
        /// The constructor always overwrites this initial 10.
        /// </summary>
        private int m_value = 10;

        public override DebuffType Type
        {
            get
            {
                return DebuffType.DecreaseDefence;
            }
        }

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
                // Inactive reads 0, so a value of 20 contributes nothing while paused through
                // SetActive.
                return Active == true ? m_value : 0;
            }
        }

        public DecreaseDefence(int value, int duration) : base(duration)
        {
            // Negative amounts are logged and clamped to 0.
            if (value < 0)
            {
                Debug.LogError(string.Format("DecreaseDefence.Ctor() - Invalid value = {0}", value));
                value = 0;
            }
            m_value = value;
        }

        /// <summary>
        /// Empty, so each tick only consumes duration.
        /// </summary>
        protected override void OnTick(IUnit unit)
        {

        }

        protected override void OnUpdate(DebuffBase other)
        {
            DecreaseDefence sdebuff = (DecreaseDefence)other;
            m_value = sdebuff.m_value;
        }

        /// <summary>
        /// Always false, so reapplication always replaces this instance's values.
        /// </summary>
        protected override bool IsCurrentBetter(DebuffBase other)
        {
            return false;
        }
    }
}
