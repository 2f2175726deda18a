/*
 * Waits until the arena reaches a chosen battle phase and, if set, a chosen battle type, and then
 * fires onDone or finishes. OnUpdate polls global battle state on every update. When there is no
 * arena, only the NotInBattle target can complete, and only once the world is no longer in the
 * battle-arena state. Otherwise it tests the phase condition first and then the type filter.
 */
using Veltelix.Battle;
using HutongGames.PlayMaker;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords GameLogic")]
    [Tooltip("")]
    public class WaitBattleState : FsmStateAction
    {
        public enum State
        {
            NotInBattle = 0,
            Briefing = 1,
            InBattle = 2,
            BattleEnd = 3
        }

        public enum BattleType
        {
            Any,
            Pvp,
            Boss,
            Arena
        }

        public Veltelix.PlayMaker.Actions.WaitBattleState.State state = Veltelix.PlayMaker.Actions.WaitBattleState.State.Briefing;
        public Veltelix.PlayMaker.Actions.WaitBattleState.BattleType battleType = Veltelix.PlayMaker.Actions.WaitBattleState.BattleType.Any;

        public FsmEvent onDone;

        public override void OnUpdate()
        {
            if (global::Battle.arenaMain == null)
            {
                if (state == Veltelix.PlayMaker.Actions.WaitBattleState.State.NotInBattle && EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.BattleArena)
                {
                    Done();
                }
                return;
            }
            ArenaMain arenaMain = global::Battle.arenaMain;
            // Briefing counts only once the arena is waiting to start, is initialized, and neither
            // the briefing coroutine nor the unit-loading coroutine is running. BattleEnd likewise
            // waits for the debriefing and unit loading to stop. NotInBattle never matches here,
            // so it cannot complete while an arena exists.
            bool stateReached =
                (state == Veltelix.PlayMaker.Actions.WaitBattleState.State.Briefing && arenaMain.ArenaState == ArenaMain.StateType.WaitForStart && arenaMain.Initialized && !arenaMain.ShowBriefingCoroutinePlaying && !arenaMain.AsyncLoadUnitsCoroutinePlaying)
                || (state == Veltelix.PlayMaker.Actions.WaitBattleState.State.InBattle && arenaMain.ArenaState == ArenaMain.StateType.Run)
                || (state == Veltelix.PlayMaker.Actions.WaitBattleState.State.BattleEnd && arenaMain.ArenaState == ArenaMain.StateType.End && !arenaMain.ShowDebriefingCoroutinePlaying && !arenaMain.AsyncLoadUnitsCoroutinePlaying);
            if (!stateReached)
            {
                return;
            }
            if (battleType == Veltelix.PlayMaker.Actions.WaitBattleState.BattleType.Any)
            {
                Done();
                return;
            }
            if (battleType == Veltelix.PlayMaker.Actions.WaitBattleState.BattleType.Pvp && global::Battle.Type == Veltelix.Battle.BattleType.PvP)
            {
                Done();
                return;
            }
            if (battleType == Veltelix.PlayMaker.Actions.WaitBattleState.BattleType.Boss && global::Battle.Type == Veltelix.Battle.BattleType.Boss)
            {
                Done();
                return;
            }
            // Arena maps to the rating PvP battle type, not to plain PvP.
            if (battleType == Veltelix.PlayMaker.Actions.WaitBattleState.BattleType.Arena && global::Battle.Type == Veltelix.Battle.BattleType.RatingPvP)
            {
                Done();
            }
        }

        private void Done()
        {
            // Sending an event leaves the state through a transition, so Finish is called only
            // when there is no usable event. An event with an empty name counts as none.
            if (onDone != null && !string.IsNullOrEmpty(onDone.Name))
            {
                base.Fsm.Event(onDone);
            }
            else
            {
                Finish();
            }
        }
    }
}
