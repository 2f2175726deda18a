/*
 * Runs the steps after a portal battle as a small state machine: Start, then a debriefing window,
 * then the transition back to the metagame. canHandle gates each step on the task queue, the
 * WowTextEffect window and a delay countdown. handleTask picks the victory or defeat path from the
 * battle result, and each call advances one state. The debriefing step hands control to a queued
 * ShowWindowTask. The window's button callback clears isExecuting and sets the next state, so a
 * later handleTask call runs the transition.
 */
using UnityEngine;

using Veltelix.Battle;

namespace Logic
{
	public class PortalBattleEndTask : AdventureTask 
	{
        /// <summary>
        /// Steps run in declaration order. Victory and defeat both pass through all three.
        /// </summary>
        private enum State
        {
            Start,
            ShowDebriefing,
            TransitionToMG
        }

        private State _state = State.Start;
        /// <summary>
        /// Seconds left before canHandle lets the next step run. It counts down by frame time.
        /// </summary>
        private float _delay = 0;
        private bool _waitChest = false;

        private ArenaMain _arenaMain;
        private Veltelix.Battle.BattleResult _battleResult;

        public PortalBattleEndTask(ArenaMain arenaMain, Veltelix.Battle.BattleResult battleResult)
        {
            _arenaMain = arenaMain;
            _battleResult = battleResult;
            // Start is the only state that sets a delay here, and it sets it to zero, so the first
            // step can run at once.
            _setStateAndDelay(State.Start);
        }

        //===========================================================================================
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(PvPBattleEndTask));

        //===========================================================================================
        protected bool _executing {get; set;}
        public override bool isExecuting {
            get { return _executing; } 
            set { _executing = value; }
        }

        private ChestState _chest { get { return Battle.CurrentChest; } }
        private bool _hasChest { get { return Battle.CurrentChest != null; } }

        public override bool canHandle() 
        {
            if(!base.canHandle()) 
            {
                return false;
            }

            // Waits while a window is queued, including the debriefing window this task queues
            // itself, or while an invader spawn is pending.
            if (GameCore.Session.TaskManager.hasTaskOfType<ShowWindowTask, TrySpawnInvaderTask>())
            {
                return false;
            }

            // The WowTextEffect window must be idle before the battle-end steps continue.
            if (EoUIRoot.get<WowTextEffect>().windowState != UIWindow.WindowState.Idle)
            {
                return false;
            }

            if(_delay <= 0) 
            {
                return true;
            }
            // Each call made while waiting subtracts the frame time. For example, a 0.5 delay at
            // 60 frames per second lasts about 30 calls.
            _delay -= Time.deltaTime;
            return false;
        }
        
        //===========================================================================================
        public override bool handleTask()
        {
            if (base.handleTask()) 
            {
                return true;
            }
            // Marked busy before dispatch. The Start branches clear it again right away.
            isExecuting = true;
            // Draw uses the defeat path. Any other end type returns true without changing state.
            switch(_battleResult.BattleEnd) 
            {
                case BattleEndType.Victory: 
                    return _victoryLogic();

                case BattleEndType.Defeat: 
                case BattleEndType.Draw: 
                    return _defeatLogic();
            }
            return true;
        }

        /// <summary>
        /// States other than Start leave _delay as it was.
        /// </summary>
        private void _setStateAndDelay(State state) 
        {
            _state = state;
            switch(state) 
            {
                case State.Start: 
                    {
                        _delay = 0;
                        break;
                    }
            }
        }

        //===========================================================================================
        private bool _victoryLogic() 
        {
            UiParam.BossBattleEnd bossBattleEnd = GameParamStorage.uiParam.bossBattleEnd;
            switch(_state) 
            {
                // On victory, the portal is closed before the debriefing is shown. The defeat path
                // skips this call.
                case State.Start:
                    {
                        MetagameLocation.ClosePortalFought();
                        _setStateAndDelay(State.ShowDebriefing);
                        isExecuting = false;
                        break;
                    }
                case State.ShowDebriefing:
                    {
                        BattleDebriefingWindowVictory window = EoUIRoot.get<BattleDebriefingWindowVictory>();
                        // Invoked by the debriefing window's button. It frees the task and selects
                        // the transition as the next step.
                        System.Action callback = () =>
                        {
                            isExecuting = false;
                            _setStateAndDelay(State.TransitionToMG);
                        };

                        // The window is configured inside the ShowWindowTask delegate, so
                        // setDataOneButtonMode runs when that task shows the window rather than
                        // now.
                        GameCore.Session.TaskManager.addTask(new ShowWindowTask(window, false, delegate
                        {
                            window.setDataOneButtonMode(_arenaMain, _battleResult, callback);
                        }));
                        // Stays busy until the window callback fires.
                        isExecuting = true;
                        break;
                    }
                case State.TransitionToMG:
                    {
                        // Leaves the battle and returns true, which ends the sequence. Every other
                        // state returns false.
                        MetagameGui.TransitionFromBattle(_arenaMain);
                        return true;
                    }
            }
            return false;
        }

        //===========================================================================================
        private bool _defeatLogic() 
        {
            UiParam.BossBattleEnd bossBattleEnd = GameParamStorage.uiParam.bossBattleEnd;
            switch(_state) 
            {
                // Defeat and draw go straight to the debriefing without closing the portal.
                case State.Start:
                    {
                        _setStateAndDelay(State.ShowDebriefing);
                        isExecuting = false;
                        break;
                    }
                case State.ShowDebriefing:
                    {
                        BattleDebriefingWindowDefeat window = EoUIRoot.get<BattleDebriefingWindowDefeat>();
                        System.Action callback = () =>
                        {
                            isExecuting = false;
                            // Same hand-off as the victory path: free the task, then make the
                            // transition the next step.
                            _setStateAndDelay(State.TransitionToMG);
                        };

                        GameCore.Session.TaskManager.addTask(new ShowWindowTask(window, false, delegate
                        {
                            window.setDataOneButtonMode(_arenaMain, _battleResult, callback);
                        }));
                        isExecuting = true;
                        break;
                    }
                case State.TransitionToMG:
                    {
                        // Final step of the defeat path, identical to the victory transition.
                        MetagameGui.TransitionFromBattle(_arenaMain);
                        return true;
                    }
            }
            return false;
        }
    }
}
