/*
 * Buff that holds a Percent value and is ticked at PlayerTurnEnd with no per-tick effect. Only the
 * constructor sets Percent, so when the same type is reapplied the stored buff keeps its original
 * Percent.
 */
using UnityEngine;

namespace Veltelix.BattleLogic
{
    public class Reflection : BuffBase
    {
        /// <summary>
        /// Set once in the constructor and stored as given.
        /// </summary>
        public int Percent { get; private set; }
        
        public override BuffType Type
        {
            get
            {
                return BuffType.Reflection;
            }
        }

        public override BuffTickType TickType
        {
            get
            {
                return BuffTickType.PlayerTurnEnd;
            }
        }

        public Reflection(int percent, int duration) : base(duration)
        {
            Percent = percent;
        }

        protected override void OnTick(IUnit unit)
        {
            
        }

        /// <summary>
        /// Copies nothing, so Reflection(30, 2) already present keeps 30 when Reflection(50, 3) is
        /// added.
        /// </summary>
        protected override void OnUpdate(BuffBase other)
        {
        }

        /// <summary>
        /// Always false, so the current buff is never preferred on this check.
        /// </summary>
        protected override bool IsCurrentBetter(BuffBase other)
        {
            return false;
        }
    }
}
