/*
 * Buff that carries only its type and duration, with no amount and no per-tick effect, so code
 * using it can only test whether it is present, for example through BuffManager.Has. It counts
 * down on PlayerTurnEnd ticks, and reapplying copies nothing over.
 */
using UnityEngine;

namespace Veltelix.BattleLogic
{
    public class Provocation : BuffBase
    {
        public override BuffType Type
        {
            get
            {
                return BuffType.Provocation;
            }
        }

        public override BuffTickType TickType
        {
            get
            {
                // Counted down by Tick(PlayerTurnEnd), not by Tick(DecisionEnd).
                return BuffTickType.PlayerTurnEnd;
            }
        }

        public Provocation(int duration) : base(duration)
        {
        }

        protected override void OnTick(IUnit unit)
        {
        }

        protected override void OnUpdate(BuffBase other)
        {
            
        }

        protected override bool IsCurrentBetter(BuffBase other)
        {
            return false;
        }
    }
}
