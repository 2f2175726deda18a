/*
 * Debuff with no per-tick effect that stores a UnitSide given at construction; its TickType
 * resolves to PlayerTurnEnd whatever that side is. Reapplying copies nothing, and ToCondition maps
 * this type to the Stun condition.
 */
using UnityEngine;

namespace Veltelix.BattleLogic
{
    public class Stun : DebuffBase
    {
        /// <summary>
        /// Read only by TickType.
        /// </summary>
        private UnitSide m_side;

        public override DebuffType Type
        {
            get
            {
                return DebuffType.Stun;
            }
        }

        public override DebuffTickType TickType
        {
            get
            {
                return m_side == UnitSide.Agressor ? DebuffTickType.PlayerTurnEnd : DebuffTickType.PlayerTurnEnd;
            }
        }

        public Stun(int duration, UnitSide side) : base(duration)
        {
            m_side = side;
        }

        protected override void OnTick(IUnit unit)
        {

        }

        protected override void OnUpdate(DebuffBase other)
        {

        }

        /// <summary>
        /// Always false, so reapplication resets the duration from the newcomer.
        /// </summary>
        protected override bool IsCurrentBetter(DebuffBase other)
        {
            return false;
        }
    }
}
