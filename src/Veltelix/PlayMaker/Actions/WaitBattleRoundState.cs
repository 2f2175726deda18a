/*
 * Waits for the battle round system to enter a chosen round state, optionally in one given round,
 * and then sends onDone and finishes. OnEnter records the state already in force, so OnUpdate
 * reacts only to a change of state and not to a state that held when the action started. Each
 * update compares the current state with the last one seen and then stores it.
 */
using Veltelix.BattleLogic;
using HutongGames.PlayMaker;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords GameLogic")]
    [Tooltip("")]
    public class WaitBattleRoundState : FsmStateAction
    {
        public enum State
        {
            RoundBegin = 1,
            AutoAttack = 2,
            SpecialAttack = 7,
            RoundEnd = 21
        }

        public Veltelix.PlayMaker.Actions.WaitBattleRoundState.State roundState = Veltelix.PlayMaker.Actions.WaitBattleRoundState.State.SpecialAttack;

        public int number = 1;

        public FsmEvent onDone;

        private Veltelix.BattleLogic.RoundState m_lastRoundState;

        private IRoundSystem RoundSystem
        {
            get
            {
                if (global::Battle.arenaMain == null)
                {
                    return null;
                }
                return global::Battle.arenaMain.RoundSystem;
            }
        }

        public override void OnEnter()
        {
            m_lastRoundState = ((RoundSystem == null) ? Veltelix.BattleLogic.RoundState.Idle : RoundSystem.State);
        }

        public override void Reset()
        {
            roundState = State.SpecialAttack;
            number = 1;
        }

        public override void OnUpdate()
        {
            if (RoundSystem == null || RoundSystem.State == m_lastRoundState)
            {
                return;
            }
            // The two enums are compared by their integer values, so each State member must keep
            // the same number as the matching RoundState value.
            if ((int)RoundSystem.State == (int)roundState)
            {
                // A negative number matches any round. For example, number 3 fires only when the
                // change into the chosen state happens during round 3.
                if (number < 0 || number == RoundSystem.RoundNumber)
                {
                    if (onDone != null)
                    {
                        base.Fsm.Event(onDone);
                    }
                    Finish();
                }
            }
            m_lastRoundState = RoundSystem.State;
        }
    }
}
