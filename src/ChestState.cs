/*
 * Tracks the reward chest for the current mission: which entry of the mission's final chest list
 * is active, how many keys have been collected toward opening it, and which resource and booster
 * rewards it holds. Rewards are rebuilt by _updateRewards on construction, on moving to the next
 * chest and on an override. They can be collected only once the key count reaches maxKeys. The
 * static factories build boss and dungeon chests with full keys and rewards added by hand instead
 * of from chest data.
 */
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Logger;

public class ChestState
{
    private static readonly Logger _log = Logger.get(typeof(ChestState), false);

    private int _number;

    private int _currentKeys;
    /// <summary>
    /// Boss chests get no rewards from chest data; their lists are filled only by the static
    /// factories.
    /// </summary>
    bool _isBossChest;

    private List<ChestData.RewardResource.Instance> _resources = new List<ChestData.RewardResource.Instance>();
    private List<ChestData.RewardBooster.Instance> _booster = new List<ChestData.RewardBooster.Instance>();

    /// <summary>
    /// One-shot chest id that the next TryOverride call on any instance consumes, after which it is
    /// reset to -1.
    /// </summary>
    public static int NextOverridedChestId = -1;
    /// <summary>
    /// When not -1, this chest id is used instead of the mission list entry, and nextChest stops
    /// advancing number.
    /// </summary>
    private int _overridedId = -1;
    /// <summary>
    /// Resolves chest data on each access. number may equal the list count, so it is first clamped
    /// to the last index; with 4 entries and number 4, index 3 is used. An override takes
    /// precedence, and an empty list leaves the index at -1 and returns null.
    /// </summary>
    private ChestData _chestData
    {
        get
        {
            var list = UserData.CurrentMission.finalChestList;

            int chestNumber = number;
            if(chestNumber >= list.Count)
                chestNumber = list.Count - 1;

            if (_overridedId != -1)
                return ChestData.Get(_overridedId);

            if (chestNumber >= 0 && chestNumber < list.Count)
                return ChestData.Get(list[chestNumber]);
 
            return null;
        }
    }

    /// <summary>
    /// Drops crystals and ether wind when the mission forbids them. At most five rewards remain:
    /// resources are trimmed to five first and boosters fill what is left, so 4 resources and 3
    /// boosters keep only 1 booster.
    /// </summary>
    private void _updateRewards()
    {
        // Fresh empty lists; the factories add to these afterwards.
        if(_isBossChest || _chestData == null)
        {
            _resources = new List<ChestData.RewardResource.Instance>();
            _booster = new List<ChestData.RewardBooster.Instance>();

            return;
        }

        _resources = _chestData.ProcessResources(UserData.CurrentMission);
        _booster = _chestData.ProcessBoosters(UserData.CurrentMission, GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId));
        for (int i = 0; i < _resources.Count; i++)
        {
            if ((!UserData.CurrentMissionData.CanDropCrystals && _resources[i].Resource == SharedTypes.UserResource.CRYSTALS) ||
                (!UserData.CurrentMissionData.CanDropEtherWind && _resources[i].Resource == SharedTypes.UserResource.ETHER_WIND))
            {
                // Decrementing i rechecks the element that shifted into this slot.
                _resources.RemoveAt(i--);
            }
        }

        while (_resources.Count > 5) _resources.RemoveAt(_resources.Count - 1);
        while (_booster.Count > 5 - _resources.Count) _booster.RemoveAt(_booster.Count - 1);
    }

    public ChestState()
    {
        number = 0;

        _updateRewards ();
    }

    public ChestState(int keyNumber, bool isBossChest) : this(keyNumber, 0, isBossChest) {}

    public ChestState(int keyNumber, int chestNumber, bool isBossChest)
    {
        // Both fields are set before _updateRewards, which reads _chestData through number and
        // checks _isBossChest.
        number = chestNumber;
        _isBossChest = isBossChest;

        _updateRewards();
        // A negative count becomes 0 and an oversized one becomes maxKeys.
        currentKeys = Mathf.Clamp(keyNumber, 0, maxKeys);
    }

    /// <summary>
    /// AsReadOnly wraps the live list, so later removals show through a wrapper already handed out.
    /// </summary>
    public ReadOnlyCollection<ChestData.RewardResource.Instance> resources { get { return _resources.AsReadOnly(); } }

    public ReadOnlyCollection<ChestData.RewardBooster.Instance> boosters { get { return _booster.AsReadOnly(); } }
 
    public int id { get { return _chestData == null ? -1 : _chestData.Id; } }

    public bool isBossChest { get { return _isBossChest; } }

    public int currentKeys
    {
        get { return _currentKeys; }
        // Raises KeyChangedEvent on every set, even when the value is unchanged.
        private set
        {
            _currentKeys = value;

            if (KeyChangedEvent != null)
                KeyChangedEvent();
        }
    }

    public int number
    {
        get { return _number; }
        private set
        {
            ReadOnlyCollection<int> chestsCount = UserData.CurrentMission.finalChestList;
            // Clamped to 0..Count inclusive, so number can sit one past the last index; _chestData
            // then uses the last entry.
            _number = Mathf.Clamp(value, 0, chestsCount.Count);

            if (NumberChangedEvent != null)
                NumberChangedEvent();
        }
    }
    public static int maxKeys { get { return UserData.CurrentMission.numberOfKeysForChest; } }

    public bool isLastChest { get { ReadOnlyCollection<int> chestsCount = UserData.CurrentMission.finalChestList; return number == chestsCount.Count - 1; } }

    public bool oneKeyLeft { get { return currentKeys + 1 == maxKeys; } }
    /// <summary>
    /// Uses &gt;= because addKey does not cap the count.
    /// </summary>
    public bool hasAllKeys { get { return currentKeys >= maxKeys; } }

    /// <summary>
    /// Returns null when the given list is empty, since a boss chest starts with no rewards.
    /// </summary>
    public static ChestState createForDungeon(List<ChestData.RewardResource.Instance> reward)
    {
        ChestState state = new ChestState(maxKeys, true);
        foreach (var res in reward)
        {
            state._resources.Add(res);
        }

        if (state._resources.Count == 0 && state._booster.Count == 0)
            return null;

        return state;
    }

    public static ChestState createForBoss()
    {
        if (UserData.CurrentMission == null)
            return null;

        // Events count as replayed when the current event is completed, other episodes when the
        // mission is completed; replay selects the separate amounts and chances below.
        bool isReplay = false;
        if (UserData.CurrentMission.episode.type == GameEpisode.Type.Event)
            isReplay = UserData.Stats.completedEvents.Contains(UserData.Stats.currentEventId);
        else
            isReplay = UserData.Stats.CompletedMissions.Contains(UserData.CurrentMission.Id);

        ChestState state = new ChestState(maxKeys, true);

        int etherAmount = isReplay? UserData.CurrentMission.bossRewardEtherReplay : UserData.CurrentMission.bossRewardEther;
        // The cast truncates: 7 ether at coefficient 0.5 gives 3.5 and then 3, and a result under
        // 1 adds no ether.
        etherAmount = (int)((float)etherAmount * SharedTypes.GameCoefficients.Instance.EtherDropBoss);
        if (etherAmount > 0)
            state._resources.Add(new ChestData.RewardResource.Instance(ChestData.RewardResource.GetEther(etherAmount, etherAmount), etherAmount));

        if (UserData.CurrentMissionData.CanDropCrystals)
        {
            if (Common.MathMisc.checkChance(isReplay ? UserData.CurrentMission.bossRewardCrystalChanceReplay : UserData.CurrentMission.bossRewardCrystalChance))
            {
                int crystalAmount = UserData.CurrentMission.bossRewardCrystal;
                ChestData.RewardResource crystals = ChestData.RewardResource.GetCrystal(UserData.CurrentMission.bossRewardCrystal, UserData.CurrentMission.bossRewardCrystal);
                if (crystalAmount > 0)
                    state._resources.Add(new ChestData.RewardResource.Instance(crystals, crystalAmount));
            }
        }

        if (UserData.CurrentMissionData.CanDropEtherWind)
        {
            if (Common.MathMisc.checkChance(isReplay ? UserData.CurrentMission.bossRewardEtherWindChanceReplay : UserData.CurrentMission.bossRewardEtherWindChance))
            {
                ChestData.RewardResource etherWind = ChestData.RewardResource.GetEtherWind(UserData.CurrentMission.bossRewardEtherWind, UserData.CurrentMission.bossRewardEtherWind);
                // The range has equal bounds, so the random value is bossRewardEtherWind.
                int etherWindAmount = etherWind.RandomIntValue;
                if (etherWindAmount > 0)
                    state._resources.Add(new ChestData.RewardResource.Instance(etherWind, etherWindAmount));
            }
        }

        // The unit needs a passing roll, a boss record and an existing unlocked unit.
        if (Common.MathMisc.checkChance(isReplay ? UserData.CurrentMission.bossRewardUnitChanceOnReplay : UserData.CurrentMission.bossRewardUnitChance))
        {
            int unitId = UserData.CurrentMission.bossId;

            BossData boss;
            if (StorageBase<BossData>.Instance.TryGet(UserData.CurrentMission.bossId, out boss))
            {
                if (UnitData.Exist(boss.UnlockedUnit))
                {
                    ChestData.RewardBooster.Instance inst = new ChestData.RewardBooster.Instance(boss.UnlockedUnit, UserData.CurrentMission.bossRewardUnitLevel, 1, SharedTypes.BoosterSkinType.Wood, false);
                    state._booster.Add(inst);
                }
            }
        }

        // A boss chest with nothing rolled is returned as null rather than empty.
        if (state._resources.Count == 0 && state._booster.Count == 0)
            return null;

        return state;
    }

    private void _collectReward(ChestData.RewardResource.Instance reward)
    {
        UserData.Stats.IncrResource(reward.Resource, reward.Value);
    }

    private void _collectReward(ChestData.RewardBooster.Instance reward, bool autoCollected)
    {
        GameMission missionData = GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId);
        UnitInstance unit = UserData.UnitCollection.Add(reward.UnitId, reward.Level, true, false);
        unit.IsEther = reward.IsEther;

        if (DataSync.IsInit)
            DataSync.LocalSaveAll();
        // Auto-collected units open no window; boss chests pass false as the fourth argument where
        // other chests pass true.
        if (!autoCollected)
        {
            if(isBossChest)
                EtherGUI.LogicTasksWrap.queueMetagameUnitWindow(unit, false, null, false, true);
            else
                EtherGUI.LogicTasksWrap.queueMetagameUnitWindow(unit, false, null, true, true);
        }
    }

    /// <summary>
    /// Does nothing and logs an error until all keys are in. The reward is matched with == against
    /// resources first, then boosters. The first match is granted, logged to analytics while still
    /// in its list (when chest data exists) and removed. A reward in neither list is ignored.
    /// </summary>
    public void collectReward(ChestData.RewardBase.Instance reward, bool autoCollected)
    {
        if (!hasAllKeys) {
            _log.Error("Chest is not opened yet");

            return;
        }

        for (int  i = 0; i < _resources.Count; i++)
        {
            if (reward == _resources[i])
            {
                _collectReward(_resources[i]);
                if (_chestData != null)
                    Kontagent.ChestLog.OnCollectRewards (this, _resources[i]);
                
                _resources.RemoveAt(i);

                return;
            }
        }

        for (int i = 0; i < _booster.Count; i++)
        {
            if (reward == _booster[i])
            {
                _collectReward(_booster[i], autoCollected);
                if (_chestData != null)
                    Kontagent.ChestLog.OnCollectRewards (this, _booster[i]);
                
                _booster.RemoveAt(i);
           
                return;
            }
        }
    }

    public void collectRewards()
    {
        if (!hasAllKeys) {
            _log.Error("Chest is not opened yet");

            return;
        }
        // Boosters are collected as auto-collected, so no unit windows are queued. One analytics
        // event covers the whole chest before both lists are cleared.
        foreach (var res in resources) _collectReward(res);
        foreach (var un in boosters)  _collectReward(un, true);
        if (_chestData != null)   
            Kontagent.ChestLog.OnCollectRewards (this);
        
        _resources.Clear();
        _booster.Clear();
    }

    /// <summary>
    /// No upper bound; hasAllKeys treats any count at or above maxKeys as open.
    /// </summary>
    public void addKey() { currentKeys += 1; }

    /// <summary>
    /// On the last chest this only logs an error. With an override active, number stays put while
    /// keys reset and rewards are rebuilt from the overriding data.
    /// </summary>
    public void nextChest()
    {
        if (!isLastChest)
        {
            if(_overridedId == -1)
                number = number + 1;

            currentKeys = 0;
            _updateRewards ();
        }
        else
            _log.Error("Can't move the to next chest");
    }

    /// <summary>
    /// Subscribers attached after construction miss the changes made in the constructor.
    /// </summary>
    public System.Action KeyChangedEvent;
    public System.Action NumberChangedEvent;

    /// <summary>
    /// Does nothing when no override is pending. Clearing the static id means only this chest takes
    /// it.
    /// </summary>
    public void TryOverride()
    {
        if(NextOverridedChestId == -1)
            return;

        _overridedId = NextOverridedChestId;
        NextOverridedChestId = -1;
        _updateRewards();
    }
}
