/*
 * Buff that holds an amount other code reads through Value, with no per-tick effect; DecisionEnd
 * ticks only count its duration down. Value reads 0 while inactive. Reapplying copies the
 * newcomer's amount into the stored buff.
 */
using UnityEngine;

namespace Veltelix.BattleLogic
{
    public class IncreaseAttack : BuffBase
    {
        /// <summary>
        /// The constructor always overwrites this initial 10.
        /// </summary>
        private int m_value = 10;

        public override BuffType Type
        {
            get
            {
                return BuffType.IncreaseAttack;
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
                // A value of 12 reads 0 while BuffManager.SetActive has turned the buff off.
                return Active == true ? m_value : 0;
            }
        }

        public IncreaseAttack(int value, int duration) : base(duration)
        {
            // Negative amounts are logged and clamped to 0.
            if (value < 0)
            {
                Debug.LogError(string.Format("IncreaseAttack.Ctor() - Invalid value = {0}", value));
                value = 0;
            }
            m_value = value;
        }

        /// <summary>
        /// Empty, so a tick has no effect on the unit.
        /// </summary>
        protected override void OnTick(IUnit unit)
        {

        }

        protected override void OnUpdate(BuffBase other)
        {
            IncreaseAttack sbuff = (IncreaseAttack)other;
            m_value = sbuff.m_value;
        }

        protected override bool IsCurrentBetter(BuffBase other)
        {
            // Always false, so a newcomer is never refused on these grounds.
            return false;
        }
    }
}
