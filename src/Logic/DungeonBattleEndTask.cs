/*
 * Runs as a task that the task manager polls: canHandle decides whether a step may run now, and
 * handleTask runs one step of _state per call. The debriefing step hands its window to a
 * ShowWindowTask and sets isExecuting; the window's callback clears it and picks the next state,
 * so the sequence waits on that window. Battle.CurrentChest is read both to choose the chest step
 * and, through _waitChest, to hold the task until the chest is empty.
 */
using System.Linq;
using UnityEngine;

using Veltelix.Battle;

namespace Logic
{
	/// <summary>
	/// Steps through the end of a dungeon battle: a victory spends one activation of the dungeon
	/// fought; the debriefing follows, on a victory the dungeon's chest and the wait for its
	/// rewards, then the return to the world.
	/// </summary>
	public class DungeonBattleEndTask : AdventureTask
	{
        private enum State
        {
            Start,
            ShowDebriefing,
            OpenChest,
            TransitionToMG
        }

        /// <summary>
        /// _state only moves forward; OpenChest is skipped on a defeat or when there is no chest.
        /// </summary>
        private State _state = State.Start;
        /// <summary>
        /// Seconds left before canHandle lets the task run; it is set only when the chest opens.
        /// </summary>
        private float _delay = 0;
        private bool _waitChest = false;

        private ArenaMain _arenaMain;
        private Veltelix.Battle.BattleResult _battleResult;

        public DungeonBattleEndTask(ArenaMain arenaMain, Veltelix.Battle.BattleResult battleResult)
        {
            _arenaMain = arenaMain;
            _battleResult = battleResult;
        }

        /// <summary>
        /// Read from _battleResult each time it is used, not stored.
        /// </summary>
        private bool _isVictory { get { return _battleResult.BattleEnd == BattleEndType.Victory; } }

        public override bool canHandle()
        {
            if (!base.canHandle())
            {
                return false;
            }

            // This also holds the task while its own debriefing ShowWindowTask is still queued.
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

            // The delay counts down only on frames that passed every check above, so the extra
            // second after the chest starts only once its rewards are gone; at 60 frames per
            // second it takes about 60 calls.
            if (_delay <= 0)
            {
                return true;
            }
            _delay -= Time.deltaTime;
            return false;
        }

        /// <summary>
        /// The dungeon fought is the one whose next reward the battle was entered with.
        /// </summary>
        private static void _spendDungeonFought()
        {
            var reward = Battle.dungeonReward;
            // The dungeon is found by the identity of its first reward, not by equal values; if
            // nothing matches, nothing is spent.
            WorldGridLogic.DungeonBuilding dungeon = UserData.CurrentMissionData.DungeonBuildings
                .FirstOrDefault(b => b.resourceRewards.Count > 0 && ReferenceEquals(b.resourceRewards[0], reward));
            if (dungeon != null)
            {
                dungeon.OnVictory();
            }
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
                    if (_isVictory)
                    {
                        _spendDungeonFought();
                    }
                    _state = State.ShowDebriefing;
                    break;

                case State.ShowDebriefing:
                    {
                        System.Action callback = () =>
                        {
                            isExecuting = false;
                            // Decided when the window calls back, reading CurrentChest at that
                            // moment.
                            _state = (_isVictory && Battle.CurrentChest != null) ? State.OpenChest : State.TransitionToMG;
                        };

                        // The cast gives the conditional a single type for both windows.
                        BattleDebriefingWindowBase window = _isVictory
                            ? (BattleDebriefingWindowBase)EoUIRoot.get<BattleDebriefingWindowVictory>()
                            : EoUIRoot.get<BattleDebriefingWindowDefeat>();
                        GameCore.Session.TaskManager.addTask(new ShowWindowTask(window, false, delegate
                        {
                            // The window's data is set by this delegate when the ShowWindowTask
                            // runs, not when it is queued.
                            window.setDataOneButtonMode(_arenaMain, _battleResult, callback);
                        }));
                        isExecuting = true;
                        break;
                    }

                case State.OpenChest:
                    _arenaMain.ShowChest();
                    _waitChest = true;
                    _state = State.TransitionToMG;
                    // Leaving after an opened chest waits one second more.
                    _delay = 1;
                    break;

                case State.TransitionToMG:
                    // The only state that returns true, ending the sequence after the return to
                    // the world.
                    MetagameGui.TransitionFromBattle(_arenaMain);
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
