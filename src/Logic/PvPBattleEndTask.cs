/*
 * Drives the sequence after a PvP battle as a state machine advanced one step per handleTask call.
 * canHandle gates each step on the task queue, social-sharing tasks, the WowTextEffect window, a
 * pending chest and a delay countdown. On victory, a debriefing window offers one of four
 * follow-ups depending on a feature flag and the chest state: open the chest, create a chest,
 * fight the next battle, or a choice between the next battle and quitting. The chest flow can loop
 * back into creating another chest. On defeat, an existing chest is exploded before leaving, or
 * the player may retry unless out of lives and purchases. Window callbacks and the explosion
 * callback clear isExecuting and set the next state.
 */
using UnityEngine;

using Veltelix.Battle;

namespace Logic
{
	public class PvPBattleEndTask : AdventureTask 
	{
        /// <summary>
        /// Declaration order is not the run order. Each path picks its own successors inside
        /// _victoryLogic and _defeatLogic.
        /// </summary>
        private enum State
        {
            Start,
            ShowStreakDebriefing,
            ShowNormalDebriefing,
            DestroyChest,
            CreateChest,
            OpenChest,
            NextBattle,
            TransitionToMG
        }

        private State _state = State.Start;
        /// <summary>
        /// Countdown in seconds consumed by canHandle. Only _setStateAndDelay assigns it.
        /// </summary>
        private float _delay = 0;
        /// <summary>
        /// Set once the chest has been shown. From then on, canHandle waits until the current chest
        /// has no resources and no boosters left.
        /// </summary>
        private bool _waitChest = false;

        private ArenaMain _arenaMain;
        private Veltelix.Battle.BattleResult _battleResult;
        
        public PvPBattleEndTask(ArenaMain arenaMain, Veltelix.Battle.BattleResult battleResult)
        {
            _arenaMain = arenaMain;
            _battleResult = battleResult;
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

        /// <summary>
        /// Both read the shared Battle.CurrentChest on each access, so they reflect the chest at
        /// that moment.
        /// </summary>
        private ChestState _chest { get { return Battle.CurrentChest; } }
        private bool _hasChest { get { return Battle.CurrentChest != null; } }

        public override bool canHandle() 
        {
            if(!base.canHandle()) 
            {
                return false;
            }

            // Blocks while any window or invader-spawn task is queued. This includes the
            // debriefing window this task queues itself.
            if (GameCore.Session.TaskManager.hasTaskOfType<ShowWindowTask, TrySpawnInvaderTask>())
            {
                return false;
            }

            // Facebook share and social network tasks also take priority over the battle-end
            // steps.
            if(GameCore.Session.TaskManager.hasTaskOfType<FacebookShareTask>())
            {
                return false;
            }

            if(GameCore.Session.TaskManager.hasTaskOfType<SocialNetworkTask>())
            {
                return false;
            }

            if (EoUIRoot.get<WowTextEffect>().windowState != UIWindow.WindowState.Idle)
            {
                return false;
            }

            if(_waitChest) 
            {
                // Holds the task until the shown chest's resources and boosters have all been
                // drained.
                if(Battle.CurrentChest.resources.Count > 0 || Battle.CurrentChest.boosters.Count > 0)
                {
                    return false;
                }
            }

            // The delay is only checked after all other gates pass, so it starts counting down
            // only once they are clear.
            if(_delay <= 0) 
            {
                return true;
            }
            // For example, a delay of 1 at 60 frames per second lasts about 60 canHandle calls
            // after the other gates open.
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
            isExecuting = true;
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
        /// Sets the state and its delay. Start gets 0, and TransitionToMG gets 1 only when coming
        /// from OpenChest. All other states keep the current _delay.
        /// </summary>
        private void _setStateAndDelay(State state) 
        {
            State prevState = _state;
            _state = state;
            switch(state) 
            {
                case State.Start: 
                    {
                        _delay = 0;
                        break;
                    }
                case State.TransitionToMG: 
                    {
                        // The one-second pause follows opening the last chest, before leaving the
                        // battle.
                        if(prevState == State.OpenChest) 
                        {
                            _delay = 1;
                        }
                        else 
                        {
                            _delay = 0;
                        }
                        break;
                    }
            }
        }

        //===========================================================================================
        private bool _victoryLogic() 
        {
            // The victory path runs Start, then ShowNormalDebriefing. After that, the window
            // button chooses OpenChest, CreateChest, NextBattle or TransitionToMG.
            UiParam.BossBattleEnd bossBattleEnd = GameParamStorage.uiParam.bossBattleEnd;
            switch(_state) 
            {
                case State.Start:
                    {
                        _setStateAndDelay(State.ShowNormalDebriefing);
                        isExecuting = false;
                        break;
                    }
                case State.ShowNormalDebriefing:
                    {
                        BattleDebriefingWindowVictory window = EoUIRoot.get<BattleDebriefingWindowVictory>();

                        // Every button callback goes through this helper: it frees the task and
                        // sets the chosen state and its delay.
                        System.Action<State> changeState = (State s) => 
                        {
                            isExecuting = false;
                            _setStateAndDelay(s);
                        };

                        System.Action openChest = () => 
                        {
                            changeState(State.OpenChest);
                        };

                        System.Action createChest = () => 
                        {
                            changeState(State.CreateChest);
                        };

                        System.Action nextBattle = () =>
                        {
                            changeState(State.NextBattle);
                        };

                        System.Action quitBattle = () => 
                        {
                            changeState(State.TransitionToMG);
                        };

                        // Without the fight-again feature, the only button leads back to the
                        // metagame.
                        if(!GameCore.isFeatureEnabled(SharedTypes.GameFeature.FightAgainOnVictory)) 
                        {
                            GameCore.Session.TaskManager.addTask(new ShowWindowTask(window, false, delegate
                            {
                                window.setDataOneButtonMode(_arenaMain, _battleResult, quitBattle);
                            }));
                        }
                        else 
                        {
                            // Branches are tried in order. A current chest with all keys and no
                            // ChestController active is opened first. A first chest is created
                            // next. Any other existing chest leads straight to the next battle.
                            if(_hasChest && _chest.hasAllKeys && !_arenaMain.ChestController)
                            {
                                GameCore.Session.TaskManager.addTask(new ShowWindowTask(window, false, delegate
                                {
                                    window.setDataOneButtonMode(_arenaMain, _battleResult, openChest);
                                }));
                            }
                            else if(Battle.FirstChest)
                            {
                                GameCore.Session.TaskManager.addTask(new ShowWindowTask(window, false, delegate
                                {
                                    window.setDataOneButtonMode(_arenaMain, _battleResult, createChest);
                                }));
                            }
                            else if(_hasChest)
                            {
                                GameCore.Session.TaskManager.addTask(new ShowWindowTask(window, false, delegate
                                {
                                    window.setDataOneButtonMode(_arenaMain, _battleResult, nextBattle);
                                }));
                            }
                            else
                            {
                                // With no chest at all, the player chooses between the next battle
                                // and quitting.
                                GameCore.Session.TaskManager.addTask(new ShowWindowTask(window, false, delegate
                                {
                                    window.setDataDialogMode(_arenaMain, _battleResult, nextBattle, quitBattle);
                                }));
                            }
                        }
                        // Busy until one of the callbacks above runs.
                        isExecuting = true;
                        break;
                    }
                case State.OpenChest:
                    {
                    	// From here on, canHandle holds the task until the chest contents are
                    	// drained.
                    	_arenaMain.ShowChest();
                        _waitChest = true;

                        // A current event id other than -1 counts as time attack, and the &= true
                        // leaves the flag unchanged.
                        bool isTimeAttackEnabled = UserData.Stats.currentEventId != -1;
                        bool _hasLeftChests = !_chest.isLastChest;
                        if (isTimeAttackEnabled)
                            _hasLeftChests &= true;
                        else if (UserData.CurrentMission.dropOnlyOneChestAfterComplete)
                            _hasLeftChests &= !(UserData.Stats.IsEpisodeCompleted(UserData.CurrentEpisode.Id));

                        if (_hasLeftChests)
                        {
                            // More chests remain, so the next step creates a new one.
                            _setStateAndDelay(State.CreateChest);
                        }
                        else
                        {
                            _setStateAndDelay(State.TransitionToMG);
                        }
                        isExecuting = false;
                        break;
                    }
                case State.CreateChest:
                    {
	                	// Hides the resources panel, shows the chest-found window and returns
	                	// true. The task ends here, with no transition to the metagame.
	                	EoUIRoot.get<ResourcesPanel>().hide(UIWindow.WindowMode.Animated);
	                   	EoUIRoot.get<ChestFoundWindow>().show(_arenaMain);
	                	return true;
                    }
                case State.NextBattle:
                    {
                        // Starts the next battle and ends this task.
                        _arenaMain.NextBattle();
                        return true;
                    }
                case State.TransitionToMG:
                    {
                        // Leaves the battle, which is the last step on every path that does not
                        // continue fighting.
                        MetagameGui.TransitionFromBattle(_arenaMain);
                        return true;
                    }
            }
            return false;
        }
        
        //===========================================================================================
        private bool _defeatLogic() 
        {
            // The defeat path runs Start, then the streak debriefing, chest destruction and
            // transition if a chest exists. Otherwise it runs the normal debriefing, then the next
            // battle or the transition.
            UiParam.BossBattleEnd bossBattleEnd = GameParamStorage.uiParam.bossBattleEnd;
            switch(_state) 
            {
                case State.Start:
                    {
                        // A held chest means a streak was running, so the streak debriefing is
                        // shown and the chest is lost.
                        if(_hasChest) 
                        {
                            _setStateAndDelay(State.ShowStreakDebriefing);
                        }
                        else 
                        {
                            _setStateAndDelay(State.ShowNormalDebriefing);
                        }
                        isExecuting = false;
                        break;
                    }
                case State.ShowStreakDebriefing:
                    {
                        BattleDebriefingWindowDefeat window = EoUIRoot.get<BattleDebriefingWindowDefeat>();
                        System.Action callback = () =>
                        {
                            // Here the state is set before the flag is cleared, the reverse of the
                            // victory helper. Both end with the next step, DestroyChest.
                            _setStateAndDelay(State.DestroyChest);
                            isExecuting = false;
                        };

                        GameCore.Session.TaskManager.addTask(new ShowWindowTask(window, false, delegate
                        {
                            window.setDataOneButtonMode(_arenaMain, _battleResult, callback);
                        }));
                        isExecuting = true;
                        break;
                    }
                case State.DestroyChest:
                    {
                        // Busy until the explosion animation calls back.
                        isExecuting = true;
                        _arenaMain.ShowChestExplosion(() => 
                        {
                            // Drops every queued ChestCollectedTask by exact type match, so
                            // subclasses of it are kept. The transition is then scheduled.
                            GameCore.Session.TaskManager.removeTasks((LogicTask task) => 
                            {
                                return task.GetType()==typeof(ChestCollectedTask);
                            });
                            _setStateAndDelay(State.TransitionToMG);
                            isExecuting = false;
                        });
                        break;
                    }
                case State.ShowNormalDebriefing:
                    {
                        BattleDebriefingWindowDefeat window = EoUIRoot.get<BattleDebriefingWindowDefeat>();
                        System.Action nextBattle = () =>
                        {
                            _setStateAndDelay(State.NextBattle);
                            isExecuting = false;
                        };

                        System.Action quitBattle = () =>
                        {
                            _setStateAndDelay(State.TransitionToMG);
                            isExecuting = false;
                        };

                        // For example, with 0 lives, LifeBoughtTimes 3 and lifeSeqLimit 3, only
                        // the quit button is offered. With 1 life, or fewer purchases than the
                        // limit, the retry-or-quit dialog is shown.
                        if(UserData.Stats.Lives < 1 && UserData.CurrentMissionData.LifeBoughtTimes >= GameParamStorage.storeParam.lifeSeqLimit)
                        { 
                            GameCore.Session.TaskManager.addTask(new ShowWindowTask(window, false, delegate
                            {
                                window.setDataOneButtonMode(_arenaMain, _battleResult, quitBattle);
                            }));
                        }
                        else 
                        {
                            GameCore.Session.TaskManager.addTask(new ShowWindowTask(window, false, delegate
                            {
                                window.setDataDialogMode(_arenaMain, _battleResult, nextBattle, quitBattle);
                            }));
                        }
                        isExecuting = true;
                        break;
                    }
                case State.NextBattle:
                    {
                        // Retry after defeat starts the next battle and ends this task.
                        _arenaMain.NextBattle();
                        return true;
                    }
                case State.TransitionToMG:
                    {
                        MetagameGui.TransitionFromBattle(_arenaMain);
                        return true;
                    }
            }
            return false;
        }
    }
}
