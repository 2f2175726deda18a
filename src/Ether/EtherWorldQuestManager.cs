/*
 * Tracks quest progress by turning game events into quest goal updates and moving quests between
 * states. initEvents subscribes handlers on the session's global event system, and clearEvents
 * removes them. Each handler converts its event data into a goal type, equality conditions,
 * greater-or-equal conditions and an amount, then calls _onEvent. _onEvent updates every ACTIVE
 * quest in UserData.CurrentQuests and then runs _checkCompletion, which activates successor
 * quests, fires the UI update and saves. Separate entry points set initial quest states, clear the
 * new flag, claim rewards, grant gifts and rewards on state changes, and predict whether a
 * placement would advance a quest.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Common.Logger;
using SharedTypes;
using WorldGridSharedTypes;
using Veltelix.Battle;
using BattleType = Veltelix.Battle.BattleType;
using Logic;
using EventData = Logic.EventObjectBase;

namespace Ether
{
    // Helper event data classes
    namespace Events
    {
        /// <summary>
        /// Constructed with the battle type, end type and enemy; eventId and teamBonus keep their
        /// defaults unless set afterwards. Only a Victory end type leads to quest progress.
        /// </summary>
        public class BattleResultEventData : EventData
        {
            public BattleType battleType;
            public BattleEndType battleEndType;
            public int eventId;
            public DropItems teamBonus;
            public BattleHero enemy;

            public BattleResultEventData(BattleType battleType, BattleEndType battleEndType, BattleHero enemy)
            {
                this.battleType = battleType;
                this.battleEndType = battleEndType;
                this.enemy = enemy;
            }
        }

        public class UserResourceEventData : EventData
        {
            public UserResource resourceType;
            public int value;
        }

        /// <summary>
        /// Only GOLD increments count toward quests here, with incrAmount as the progress amount;
        /// param is not set by the constructor.
        /// </summary>
        public class IncrResourceEventData : EventData
        {
            public UserResource resourceType;
            public int incrAmount;
            public GeneralUserStats.Param param;

            public IncrResourceEventData(UserResource resourceType, int incrAmount)
            {
                this.resourceType = resourceType;
                this.incrAmount = incrAmount;
            }
        }

        public class BlocksChangedEvenData : EventData
        {
            public int newBlocksCnt;
        }

        /// <summary>
        /// The handler reads only the event's arrival, not itemType or coordinates, so every
        /// placement counts as one PLACE_BLOCK step.
        /// </summary>
        public class BlockPlacedEventData : EventData
        {
            public GridItemType itemType;
            public int x;
            public int y;

            public BlockPlacedEventData(GridItemType itemType, int x, int y)
            {
                this.itemType = itemType;
                this.x = x;
                this.y = y;
            }
        }

        public class BlockRecycledEventData : EventData { }

        /// <summary>
        /// zoneList is walked one zone at a time, and the same object is passed to progress logging
        /// for COMPLETE_ZONE goals.
        /// </summary>
        public class ZoneCompleteEventData : EventData
        {
            public List<ZoneInfo> zoneList;
        }

        /// <summary>
        /// locationSize becomes the greater-or-equal condition for COMPLETE_MISSION goals; a true
        /// quit suppresses that progress entirely.
        /// </summary>
        public class LocationCompleteEventData : EventData
        {
            public int locationSize;
            public bool quit;

            public LocationCompleteEventData(int locationSize, bool quit)
            {
                this.locationSize = locationSize;
                this.quit = quit;
            }
        }

        /// <summary>
        /// unitInstance.UnitId is the equality condition for FIND_CREATURE goals, so unitInstance
        /// must be non-null when dispatched.
        /// </summary>
        public class UnitObtainedEventData : EventData
        {
            public UnitInstance unitInstance;
        }

        public class PatternBlockMatched : EventData
        {
            public int count;
        }
    }

    public static class EtherWorldQuestManager
    {
        static Logger _log = Logger.get(typeof(EtherWorldQuestManager));
        /// <summary>
        /// Both constants are -1, so battle events pass the same condition values whichever name is
        /// used.
        /// </summary>
        const int INVALID_QUEST_ID = -1;
        const int GOAL_CONDITION_NONE = -1;

        //-----------------------------------------------------------
        static EventSystem m_events = new EventSystem();
        /// <summary>
        /// The quest listeners below register on GameCore.Session.globalEventSystem, not on this
        /// instance.
        /// </summary>
        public static EventSystem EventSystem
        {
            get { return m_events; }
        }

        //-----------------------------------------------------------
        static void _checkCompletion()
        {
            // Successor quests are collected here and activated only after the scan, so a quest
            // activated on this pass is not itself checked for completion until the next call.
            List<QuestInstance> list = new List<QuestInstance>();
            int active_quests = 0, completed_quests = 0;
            for (int i = 0; i < UserData.CurrentQuests.Count; i++)
            {
                QuestInstance quest = UserData.CurrentQuests[i];
                if (quest.State == QuestState.ACTIVE)
                {
                    if (quest.checkCompletion())
                    {
                        // active_quests counts ACTIVE quests whose checkCompletion returned true;
                        // completed_quests counts successors found plus ACTIVE quests that did not
                        // complete.
                        active_quests++;
                        // Each completed quest activates at most one quest: the INACTIVE quest
                        // named by its NextQuestId, because of the break. If two quests complete on the same
                        // pass, both may pick that same INACTIVE quest.
                        foreach (QuestInstance nextQuest in UserData.CurrentQuests)
                        {
                            if (nextQuest.State == QuestState.INACTIVE && nextQuest.Id == quest.NextQuestId)
                            {
                                completed_quests++;
                                list.Add(nextQuest);
                                break;
                            }
                        }
                    }
                    else
                    {
                        completed_quests++;
                    }
                }
            }
            foreach (QuestInstance quest in list)
            {
                quest.setState(QuestState.ACTIVE);
            }
            // The main-quest event fires only when at least one quest completed, none of the
            // completed quests had an INACTIVE successor, and every ACTIVE quest completed. For
            // example, one ACTIVE quest completing with no INACTIVE successor gives counts 1 and 0
            // and dispatches; a second ACTIVE quest left incomplete would raise the second count
            // to 1 and suppress it.
            if (active_quests > 0 && completed_quests == 0 && !Testing.BotControl.BotEnabled)
            {
                GameCore.Session.globalEventSystem.dispatch(new Events.MainQuestCompleteEventData(), false);
            }
            EoUIRoot.fireUpdateEvent();
            // With SaveOnPause set, saving is left to the pause path; otherwise every completion
            // check writes location data.
            if (!UserData.SaveOnPause)
                UserData.SaveLocationData();
        }

        //-----------------------------------------------------------
        static void _onPatternBlockPlaced(Events.PatternBlockMatched data)
        {
            // Each event adds exactly one to PatternCurrSize of every ACTIVE quest with a pattern
            // goal enabled.
            for (int i = 0; i < UserData.CurrentQuests.Count; i++)
            {
                var quest = UserData.CurrentQuests[i];
                if (quest.State == QuestState.ACTIVE && quest.Data.PatternGoal.enable)
                {
                    quest.PatternCurrSize += 1;
                }
            }
            _checkCompletion();
        }

        //-----------------------------------------------------------
        static void _onEvent(QuestGoalType eventType, List<int> eqConds, List<int> eqGtConds, int value, EventObjectBase data)
        {
            for (int i = 0; i < UserData.CurrentQuests.Count; i++)
            {
                QuestInstance quest = UserData.CurrentQuests[i];
                // Because of left-to-right evaluation, updateGoals runs for every ACTIVE quest
                // whatever the event type. Only a successful COMPLETE_ZONE update reaches the
                // cast, and that type is only sent by _onZoneComplete with ZoneCompleteEventData,
                // so the cast result is non-null there.
                if (quest.State == QuestState.ACTIVE && quest.updateGoals(eventType, eqConds, eqGtConds, value) && eventType == QuestGoalType.COMPLETE_ZONE)
                {
                    Events.ZoneCompleteEventData zoneCompleteData = data as Events.ZoneCompleteEventData;
                    Kontagent.ProgressLog.OnQuestProgressed(quest, zoneCompleteData.zoneList);
                }
            }
            // Runs once per _onEvent call, so handlers that call _onEvent several times also check
            // completion and save several times.
            _checkCompletion();
        }

        //-----------------------------------------------------------
        static void _onBattleComplete(Events.BattleResultEventData data)
        {
            if (data.battleEndType != BattleEndType.Victory) return;

            switch (data.battleType)
            {
                case BattleType.Boss:
                    // Win goals carry no conditions, and each victory adds one.
                    _onEvent(QuestGoalType.WIN_BOSS, new List<int>() { INVALID_QUEST_ID }, new List<int>() { GOAL_CONDITION_NONE }, 1, data);
                    break;
                case BattleType.PvP:
                    _onEvent(QuestGoalType.WIN_PVP_BATTLE, new List<int>() { INVALID_QUEST_ID }, new List<int>() { GOAL_CONDITION_NONE }, 1, data);
                    break;
            }
        }

        //-----------------------------------------------------------
        static void _onZoneComplete(Events.ZoneCompleteEventData data)
        {
            // Each zone is a separate _onEvent call with amount 1. Completing a size 3 forest zone
            // and a size 5 water zone gives two calls, each with its terrain as the equality
            // condition and {size, 0} as greater-or-equal conditions. An empty list triggers no
            // update and no completion check.
            foreach (ZoneInfo zone in data.zoneList)
            {
                _onEvent(QuestGoalType.COMPLETE_ZONE, new List<int>() { (int)zone.Terrain }, new List<int>() { zone.Size, 0 }, 1, data);
            }
        }

        //-----------------------------------------------------------
        static void _onIncrResource(Events.IncrResourceEventData data)
        {
            switch (data.resourceType)
            {
                case UserResource.GOLD:
                    _onEvent(QuestGoalType.GAIN_GOLD, new List<int>() { GOAL_CONDITION_NONE }, new List<int>() { GOAL_CONDITION_NONE }, data.incrAmount, data);
                    break;
            }
        }

        //-----------------------------------------------------------
        static void _onBlockPlaced(Events.BlockPlacedEventData eventObj)
        {
            // PLACE_BLOCK always advances by one. PLACE_ALL_BLOCKS advances only on the placement
            // where CurrentMissionData.CurrSize equals UserData.MissionMaxSize.
            _onEvent(QuestGoalType.PLACE_BLOCK, new List<int>() { GOAL_CONDITION_NONE }, new List<int>() { GOAL_CONDITION_NONE }, 1, eventObj);
            if (UserData.MissionMaxSize == UserData.CurrentMissionData.CurrSize)
                _onEvent(QuestGoalType.PLACE_ALL_BLOCKS, new List<int>() { GOAL_CONDITION_NONE }, new List<int>() { GOAL_CONDITION_NONE }, 1, eventObj);
        }

        //-----------------------------------------------------------
        static void _onBlockRecycled(Events.BlockRecycledEventData eventObj)
        {
            _onEvent(QuestGoalType.RECYCLE_BLOCK, new List<int>() { GOAL_CONDITION_NONE }, new List<int>() { GOAL_CONDITION_NONE }, 1, eventObj);
        }

        //-----------------------------------------------------------
        static void _onLocationComplete(Events.LocationCompleteEventData data)
        {
            // A quit location gives no progress; otherwise the location size is matched against
            // greater-or-equal conditions.
            if (!data.quit)
                _onEvent(QuestGoalType.COMPLETE_MISSION, new List<int>() { GOAL_CONDITION_NONE }, new List<int>() { data.locationSize }, 1, data);
        }

        //-----------------------------------------------------------
        static void _onUnitObtained(Events.UnitObtainedEventData data)
        {
            _onEvent(QuestGoalType.FIND_CREATURE, new List<int>() { data.unitInstance.UnitId }, new List<int>() { GOAL_CONDITION_NONE }, 1, data);
        }

        //-----------------------------------------------------------
        public static void initEvents()
        {
            // Listeners are keyed by event data type; each handler takes exactly the type named in
            // its Action.
            GameCore.Session.globalEventSystem.addListener(new Action<Events.BattleResultEventData>(_onBattleComplete));
            GameCore.Session.globalEventSystem.addListener(new Action<Events.ZoneCompleteEventData>(_onZoneComplete));
            GameCore.Session.globalEventSystem.addListener(new Action<Events.IncrResourceEventData>(_onIncrResource));
            GameCore.Session.globalEventSystem.addListener(new Action<Events.BlockPlacedEventData>(_onBlockPlaced));
            GameCore.Session.globalEventSystem.addListener(new Action<Events.BlockRecycledEventData>(_onBlockRecycled));
            GameCore.Session.globalEventSystem.addListener(new Action<Events.LocationCompleteEventData>(_onLocationComplete));
            GameCore.Session.globalEventSystem.addListener(new Action<Events.UnitObtainedEventData>(_onUnitObtained));
            GameCore.Session.globalEventSystem.addListener(new Action<Events.PatternBlockMatched>(_onPatternBlockPlaced));
        }

        //-----------------------------------------------------------
        public static void clearEvents()
        {
            // Pairs with initEvents. The new delegates wrap the same static methods, so under C#
            // delegate equality they compare equal to the ones registered there.
            GameCore.Session.globalEventSystem.removeListener(new Action<Events.BattleResultEventData>(_onBattleComplete));
            GameCore.Session.globalEventSystem.removeListener(new Action<Events.ZoneCompleteEventData>(_onZoneComplete));
            GameCore.Session.globalEventSystem.removeListener(new Action<Events.IncrResourceEventData>(_onIncrResource));
            GameCore.Session.globalEventSystem.removeListener(new Action<Events.BlockPlacedEventData>(_onBlockPlaced));
            GameCore.Session.globalEventSystem.removeListener(new Action<Events.BlockRecycledEventData>(_onBlockRecycled));
            GameCore.Session.globalEventSystem.removeListener(new Action<Events.LocationCompleteEventData>(_onLocationComplete));
            GameCore.Session.globalEventSystem.removeListener(new Action<Events.UnitObtainedEventData>(_onUnitObtained));
            GameCore.Session.globalEventSystem.removeListener(new Action<Events.PatternBlockMatched>(_onPatternBlockPlaced));
        }

        //-----------------------------------------------------------
        public static void initQuestStates()
        {
            // Collects every NextQuestId, from quests in any state, that exists in QuestData;
            // those quests count as successors waiting for a predecessor.
            List<int> noActiveQuestIds = new List<int>();

            foreach (QuestInstance inst in UserData.CurrentQuests)
            {
                if (QuestData.Exist(inst.NextQuestId))
                    noActiveQuestIds.Add(inst.NextQuestId);
            }

            foreach (QuestInstance inst in UserData.CurrentQuests)
            {
                // Activates INACTIVE quests that no quest names as its successor. With A naming B
                // as next and C standalone, A and C become ACTIVE while B stays INACTIVE until A
                // completes in _checkCompletion.
                if (inst.State == QuestState.INACTIVE && !noActiveQuestIds.Contains(inst.Id))
                    inst.setState(QuestState.ACTIVE);
            }
        }

        public static void MarkQuestAsViewed(int questId)
        {
            // A missing id is logged and ignored. The UI update fires only when New actually
            // changes from true to false.
            QuestInstance instance = UserData.CurrentQuests.Find((QuestInstance item) => { return item.Id == questId; });
            if (instance == null)
            {
                _log.Error("Can't get quest {0}", questId);
                return;
            }
            if (instance.New)
            {
                instance.New = false;
                EoUIRoot.fireUpdateEvent();
            }
        }

        //-----------------------------------------------------------
        public static bool ClaimReward(int questId)
        {
            // Returns false for an unknown id or a quest not in REWARD state. Only REWARD moves to
            // COMPLETE, so claiming the same quest twice succeeds once.
            QuestInstance instance = UserData.CurrentQuests.Find((QuestInstance item) => { return item.Id == questId; });
            if (instance == null)
            {
                Debug.LogError("Quest not found, id=" + questId);
                return false;
            }
            if (instance.State != QuestState.REWARD)
                return false;
            
            instance.setState(QuestState.COMPLETE);
            EoUIRoot.fireUpdateEvent();

            if (!UserData.SaveOnPause)
                UserData.SaveLocationData();
            return true;
        }

        //-----------------------------------------------------------
        public static void OnQuestChangeState(int id, QuestState state)
        {
            QuestData data = QuestData.Get(id);
            // ACTIVE grants the quest's Gifts and, if its pattern goal is enabled, generates the
            // pattern from its terrain, size and center offset. COMPLETE grants Rewards and logs
            // the finish; any other state does nothing.
            if (state == QuestState.ACTIVE)
            {
                foreach (QuestReward reward in data.Gifts)
                {
                    // An unknown reward type is logged and skipped; the remaining gifts are still
                    // granted.
                    if (!OnProcessReward(reward))
                        _log.Error("Invalid gift type, questId={0}, type={1}", id, reward.rewardType);
                }

                if (data.PatternGoal.enable)
                {
                    MetagameLocation.GeneratePattern(data.PatternGoal.terrain, data.PatternGoal.size, data.PatternGoal.centerOffset);
                }
            }
            else
            {
                if (state == QuestState.COMPLETE)
                {
                    foreach (QuestReward reward in data.Rewards)
                    {
                        if (!OnProcessReward(reward))
                            _log.Error("Invalid reward type, questId={0}, type={1}", id, reward.rewardType);
                    }

                    Kontagent.ProgressLog.OnQuestFinished(data);
                }
            }
        }

        //-----------------------------------------------------------
        static bool OnProcessReward(QuestReward reward)
        {
            // Returns true for every handled type, including ETHER, which grants nothing; only
            // types outside the switch return false.
            switch (reward.rewardType)
            {
                case QuestRewardType.CREATURE:
                    // For creatures, rewardValue and param1 are passed to UnitDrop.addUnit; for
                    // the resource cases, rewardValue is the increment.
                    UnitDrop.addUnit(reward.rewardValue, reward.param1);
                    break;
                case QuestRewardType.GOLD:
                    UserData.Stats.IncrResource(UserResource.GOLD, reward.rewardValue);
                    break;
                case QuestRewardType.REAL_MONEY:
                    UserData.Stats.IncrResource(UserResource.REAL_MONEY, reward.rewardValue);
                    break;
                case QuestRewardType.BLOCKS:
                    UserData.Stats.IncrResource(UserResource.BLOCKS, reward.rewardValue);
                    break;
                case QuestRewardType.ETHER:
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Predicts whether one more placement would advance an ACTIVE quest, returning true at the
        /// first match. Only pattern goals, COMPLETE_ZONE and PLACE_ALL_BLOCKS can return true; the
        /// other goal types fall through.
        /// </summary>
        public static bool CheckIfQuestWillProgress(List<ZoneInfoShort> zoneList, bool isPartOfPattern)
        {
            //find if any goals affiliated with ZoneComplete events, need to check eqGtConditions
            foreach (QuestInstance quest in UserData.CurrentQuests)
            {
                if (quest.State != QuestState.ACTIVE)
                    continue;

                // Counts the pending placement as one pattern step. With size 5 and
                // PatternCurrSize 4, 4 + 1 >= 5 gives true.
                if (isPartOfPattern && quest.Data.PatternGoal.enable && quest.PatternCurrSize + 1 >= quest.Data.PatternGoal.size)
                    return true;

                foreach (QuestGoal goal in quest.Goals)
                {
                    // Goals already at or above their target cannot progress further and are
                    // skipped.
                    if(goal.curValue >= goal.goalValue)
                        continue;

                    switch (goal.goalType)
                    {
                        case QuestGoalType.COMPLETE_MISSION:
                            break;
                        case QuestGoalType.COMPLETE_ZONE:
                            int desiredSize;
                            TerrainType desiredTerrain;
                            // Uses the first greater-or-equal condition as the minimum size and
                            // the first equality condition as the terrain, matching how
                            // _onZoneComplete builds them. A goal for forest size 4 matches a
                            // forest zone of size 5, but not a forest zone of size 3 or a water
                            // zone of size 6.
                            desiredSize = goal.eqGtConditions[0];
                            desiredTerrain = (TerrainType)goal.eqConditions[0];
                            ZoneInfoShort zone = zoneList.Find((ZoneInfoShort z) => { return (z.Terrain == desiredTerrain && z.Size >= desiredSize); });
                            if (zone != null)
                                return true;
                            break;
                        case QuestGoalType.WIN_BOSS:
                            break;
                        case QuestGoalType.WIN_PVP_BATTLE:
                            break;
                        case QuestGoalType.PLACE_BLOCK:
                            break;
                        case QuestGoalType.PLACE_ALL_BLOCKS:
                            // Compares against CurrentMissionData.MaxSize, while _onBlockPlaced
                            // compares against UserData.MissionMaxSize. With CurrSize 9 and
                            // MaxSize 10, the next block gives true.
                            if (UserData.CurrentMissionData.CurrSize + 1 >= UserData.CurrentMissionData.MaxSize)
                                return true;
                            break;
                        case QuestGoalType.RECYCLE_BLOCK:
                            break;
                        case QuestGoalType.GAIN_GOLD:
                            break;
                        case QuestGoalType.FIND_CREATURE:
                            break;
                        default:
                            break;
                    }
                }
            }

            return false;
        }
    }
}
