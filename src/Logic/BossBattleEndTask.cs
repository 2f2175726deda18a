using UnityEngine;

using Veltelix.Battle;

namespace Logic
{
	/// <summary>
	/// Steps through the end of the mission's boss battle with the delays of the boss battle end
	/// parameters: the debriefing, on a victory the boss chest and the wait for its rewards, then
	/// the return to the world, where the mission is completed.
	/// </summary>
	public class BossBattleEndTask : AdventureTask
	{
        private enum State
        {
            Start,
            ShowDebriefing,
            OpenChest,
            TransitionToMG
        }

        private State _state = State.Start;
        private float _delay = 0;
        private bool _waitChest = false;

        private ArenaMain _arenaMain;
        private Veltelix.Battle.BattleResult _battleResult;

        public BossBattleEndTask(ArenaMain arenaMain, Veltelix.Battle.BattleResult battleResult)
        {
            _arenaMain = arenaMain;
            _battleResult = battleResult;
        }

        private static UiParam.BossBattleEnd _param { get { return GameParamStorage.uiParam.bossBattleEnd; } }

        private bool _isVictory { get { return _battleResult.BattleEnd == BattleEndType.Victory; } }

        public override bool canHandle()
        {
            if (!base.canHandle())
            {
                return false;
            }

            if (GameCore.Session.TaskManager.hasTaskOfType<ShowWindowTask, TrySpawnInvaderTask>())
            {
                return false;
            }

            if (EoUIRoot.get<WowTextEffect>().windowState != UIWindow.WindowState.Idle)
            {
                return false;
            }

            // After the chest opens, the task waits until its rewards are collected.
            if (_waitChest && Battle.CurrentChest != null &&
                (Battle.CurrentChest.resources.Count > 0 || Battle.CurrentChest.boosters.Count > 0))
            {
                return false;
            }

            // The delay of the current step counts down only while nothing else holds the task.
            if (_delay <= 0)
            {
                return true;
            }
            _delay -= Time.deltaTime;
            return false;
        }

        private void _setStateAndDelay(State state, float delay)
        {
            _state = state;
            _delay = delay;
        }

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }

            switch (_state)
            {
                case State.Start:
                    _setStateAndDelay(State.ShowDebriefing,
                        _isVictory ? _param.delayBeforeFirstVictoryDialog : _param.delayBeforeDefeatDialog);
                    break;

                case State.ShowDebriefing:
                    {
                        // The window's button clears the executing flag and picks the next step.
                        System.Action callback = () =>
                        {
                            isExecuting = false;
                            if (_isVictory && Battle.CurrentChest != null)
                            {
                                _setStateAndDelay(State.OpenChest, _param.delayBeforeChestSpawn);
                            }
                            else
                            {
                                _setStateAndDelay(State.TransitionToMG, _param.delayBeforeTransitionToMG);
                            }
                        };

                        BattleDebriefingWindowBase window = _isVictory
                            ? (BattleDebriefingWindowBase)EoUIRoot.get<BattleDebriefingWindowVictory>()
                            : EoUIRoot.get<BattleDebriefingWindowDefeat>();
                        GameCore.Session.TaskManager.addTask(new ShowWindowTask(window, false, delegate
                        {
                            window.setDataOneButtonMode(_arenaMain, _battleResult, callback);
                        }));
                        isExecuting = true;
                        break;
                    }

                case State.OpenChest:
                    _arenaMain.ShowChest();
                    _waitChest = true;
                    _setStateAndDelay(State.TransitionToMG, _param.delayBeforeTransitionToMG);
                    break;

                case State.TransitionToMG:
                    MetagameGui.TransitionFromBattle(_arenaMain);
                    // Won or lost, the boss fight ends the mission once the world is back.
                    if (GameCore.Session.sceneMode != SceneMode.Lobby)
                    {
                        CompleteMissionTask.start();
                    }
                    return true;
            }
            return false;
        }

        public override string getDebug()
        {
            return base.getDebug() + ", state: " + _state + ", result: " + _battleResult.BattleEnd;
        }
	}
}
