/*
 * Keeps the player's state around missions in one static place. The current mission's progress
 * lives in a single LocationData: AddGridItem and RemoveGridItem copy what is placed on the grid
 * into its lists, SaveLocationData serializes it into Stats.MissionData, and LoadLocationData
 * replaces it from there. A mission runs from _StartNewMission, which builds a fresh record from a
 * GameMission, through InitCurrentLocation, which hands the record to EtherWorldCore and sets
 * IsInLocation, to CompleteCurrentLocation; CurrentMissionState and GetCurrentDebriefingData judge
 * the outcome. Stats and UnitCollection are read from DataSync working copies on each access, and
 * the server event handlers that Init registers once apply admin gifts, purchases and resource
 * changes to them. Stats must be loaded before Init, and InitTimers must run before OnStatsLoad,
 * which catches up ether wind for the time spent offline.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.ObjectModel;
using Ether;
using Ether.Events;
using SharedTypes;
using WorldGrid;
using WorldGridLogic;
using WorldGridSharedTypes;
using Logic;
using Logger = Common.Logger.Logger;


public static class UserData
{
    /// <summary>
    /// The one live location record that every Current* property and grid method reads.
    /// LoadLocationData, ResetUserData and _StartNewMission replace the whole object rather than
    /// editing it.
    /// </summary>
    private static LocationData m_locationData = new LocationData();
    private static readonly Logger _log = Logger.get(typeof(UserData));

    public const string SUBSTRACT_DAYS_KEY = "subDay";

    /// <summary>
    /// While this is true, RemoveGridItem does not write the location after each removal. The
    /// record is written instead by the SaveLocationData calls in SaveAll and _StartNewMission.
    /// </summary>
    public static readonly bool SaveOnPause = true;

    public static int subDays
    {
        get;
        set;
    }

    public static int subInactivityDays
    {
        get;
        set;
    }

    public static int subHours
    {
        get;
        set;
    }

    private const string ACHIEVEMENTS_FILE_NAME = "achievements.txt";

    public static bool alwaysExcellent = false;
    public static bool alwaysRareDrop = false;
    public static bool alwaysPromoDrop = false;
    
    /// <summary>
    /// Seconds that Update has added up during this run. A value of zero means Update has not yet
    /// added any time, and that is the moment the previous session's length gets reported.
    /// </summary>
    private static float sessionDuration = 0.0F;

    /// <summary>
    /// Backing field of IsInLocation. Only the end of InitCurrentLocation sets it to true;
    /// CompleteCurrentLocation and ClearCampaign clear it. SaveLocationData and CurrentMissionState
    /// both check it.
    /// </summary>
    private static bool InLocation;

    #region User stuff

    /// <summary>
    /// These return the lists of whichever LocationData is current at the moment of the call. A
    /// reference kept across a mission start or load still points at the old record's list.
    /// </summary>
    public static List<Block> CurrentActiveBlocks { get { return m_locationData.ActiveBlocks; } }
    public static List<WorldBlockInfo> CurrentBlocks { get { return m_locationData.BlocksList; } }
    public static List<PatternBlockInfo> CurrentPatternInfo { get { return m_locationData.PatternBlockList; } }
    public static List<PortalInfo> CurrentPortals { get { return m_locationData.Portals; } }
	
	/// <summary>
	/// Log grid items that are placed on the map
	/// </summary>
	public static void AddGridItem(int x, int y, IGridItem gridItem)
	{
        // Records a placed item in the current location by its grid type, so that
        // InitCurrentLocation can rebuild the map from these lists. Stats.OnBlockPlaced fires
        // after the switch for every type, including the types that the default case only logs.
        switch (gridItem.ItemType)
        {
            case GridItemType.WORLD_BLOCK:
                {
                    var wb = (WorldBlock)gridItem;
                    // Stores the position and the four corner terrains (p00, p01, p10, p11)
                    // instead of the block object itself.
                    WorldBlockInfo item = new WorldBlockInfo(x, y, wb.p00.Terrain, wb.p01.Terrain, wb.p10.Terrain, wb.p11.Terrain);
                    m_locationData.BlocksList.Add(item);

                    // A world block counts toward both the session and total counters. It also
                    // advances CurrSize through LocationData.OnBlockPlaced, which caps it at
                    // MissionMaxSize, and stores the current weather with the record.
                    Stats.BlockCountSession++;
                    Stats.BlockCountTotal++;
                    CurrentMissionData.OnBlockPlaced();
                    CurrentMissionData.OnWeatherStateChanged(Weather.instance.currentTODName);

                    // ACHTUNG: HACK to remove block when player has won
                    //             We must remove block because we keep world blocks and encounters data in the same collection
                    if (CurrentMissionData.ActiveBlocks.Count > 0)
                    {
                        // Taking the last entry matches _StartNewMission, which loads the initial
                        // stack in reverse. For a stack [A, B, C], ActiveBlocks is [C, B, A], so
                        // the first placement removes A.
                        CurrentMissionData.ActiveBlocks.RemoveAt(CurrentMissionData.ActiveBlocks.Count - 1);
                    }
                    break;
                }
            case GridItemType.PATTERN_BLOCK:
                {
                    var pattern = (PatternBlock)gridItem;
                    // Pattern blocks are recorded with their pattern id but do not touch the block
                    // counters or CurrSize.
                    var patternInfo = new PatternBlockInfo(pattern.PatternId, x, y, pattern.p00.Terrain, pattern.p01.Terrain, pattern.p10.Terrain, pattern.p11.Terrain);
                    m_locationData.PatternBlockList.Add(patternInfo);
                    break;
                }
            case GridItemType.ENCOUNTER:
                {
                    var encounter = (Encounter)gridItem;
                    // Only PvP portals are recorded; other encounter types are not kept. The army
                    // is stored so that a reload can rebuild the portal locally instead of asking
                    // the server again.
                    switch (encounter.EncounterType)
                    {
                        case EncounterType.PVP_PORTAL:
                            {
                                var pPortal = encounter as PvpPortal;
                                m_locationData.Portals.Add(new PortalInfo(x, y, pPortal.Army));
                                break;
                            }
                    }
                    break;
                }
            case GridItemType.BUILDING:
                {
                    if (gridItem is TreasureBuilding)
                    {
                        // Any building of the same kind already at this cell is dropped first, so
                        // each of the three building lists holds at most one entry per cell. The
                        // building object itself is stored, not a copy of its fields.
                        m_locationData.TreasureBuildings.RemoveAll(b => b.X == x && b.Y == y);
                        m_locationData.TreasureBuildings.Add(gridItem as TreasureBuilding);
                    }
                    else if (gridItem is DungeonBuilding)
                    {
                        m_locationData.DungeonBuildings.RemoveAll(b => b.X == x && b.Y == y);
                        m_locationData.DungeonBuildings.Add(gridItem as DungeonBuilding);
                    }
                    else if (gridItem is BuffBuilding)
                    {
                        m_locationData.BuffBuildings.RemoveAll(b => b.X == x && b.Y == y);
                        m_locationData.BuffBuildings.Add(gridItem as BuffBuilding);
                    }
                    break;
                }
            default:
                Debug.LogWarning(string.Format("Case for {0} not implemented", gridItem.ItemType));
                break;
        }

        if (Stats.OnBlockPlaced != null)
        {
            Stats.OnBlockPlaced();
        }
	}

	/// <summary>
	/// Drops the records of the given type at (x, y). Only positions are matched, so the caller's
	/// itemType decides which lists are searched.
	/// </summary>
	public static void RemoveGridItem(int x, int y, GridItemType itemType)
	{
        switch (itemType)
        {
            case GridItemType.ENCOUNTER:
                {
                    // The matches are copied with ToList before anything is removed, because
                    // removing from Portals while the query is still reading it would fail. Every
                    // portal at that cell is removed.
                    var portalToRemove = from p in m_locationData.Portals where p.X == x && p.Y == y select p;
                    portalToRemove.ToList().ForEach(p => m_locationData.Portals.Remove(p));
                    break;
                }
            case GridItemType.WORLD_BLOCK:
                {
                    // OnBlockRemoved lowers CurrSize by one, but never below zero. It does this
                    // even when no block matched the position.
                    m_locationData.BlocksList.RemoveAll(item => item.X == x && item.Y == y);
                    m_locationData.OnBlockRemoved();
                    break;
                }
            case GridItemType.PATTERN_BLOCK:
                // Removing a pattern block leaves PatternBlockList unchanged, so
                // InitCurrentLocation still rebuilds that pattern block.
                break;
            case GridItemType.BUILDING:
                {
                    // All three building lists are searched, because the caller passes only
                    // BUILDING and not the kind of building.
                    for (int i = 0; i < m_locationData.TreasureBuildings.Count; i++)
                    {
                        if (m_locationData.TreasureBuildings[i].X == x &&
                            m_locationData.TreasureBuildings[i].Y == y)
                        {
                            // The index steps back after RemoveAt so that the element shifted into
                            // slot i is checked on the next pass. Without this, the second of two
                            // adjacent matches would be skipped.
                            m_locationData.TreasureBuildings.RemoveAt(i--);
                        }
                    }

                    for (int i = 0; i < m_locationData.DungeonBuildings.Count; i++)
                    {
                        if (m_locationData.DungeonBuildings[i].X == x &&
                            m_locationData.DungeonBuildings[i].Y == y)
                        {
                            m_locationData.DungeonBuildings.RemoveAt(i--);
                        }
                    }

                    for (int i = 0; i < m_locationData.BuffBuildings.Count; i++)
                    {
                        if (m_locationData.BuffBuildings[i].X == x &&
                            m_locationData.BuffBuildings[i].Y == y)
                        {
                            m_locationData.BuffBuildings.RemoveAt(i--);
                        }
                    }
                }
                break;
            default:
                Debug.LogError(string.Format("Case for {0} not implemented", itemType));
                break;
        }

        // The save here runs only when SaveOnPause is false.
        if (!SaveOnPause)
        {
            SaveLocationData();
        }
	}

	/// <summary>
	/// Saves the world changes.
	/// </summary>
	public static void SaveLocationData()
	{
		// Writes only while a location is active. Outside a location, the previously serialized
		// record in Stats.MissionData stays as it is.
		if(IsInLocation)
			Stats.MissionData = Spark.Serialize(m_locationData);
	}

	/// <summary>
	/// Loads the world changes.
	/// </summary>
	public static bool LoadLocationData()
	{
		// Replaces the current record wholesale with whatever Stats.MissionData holds. The method
		// returns true on every path that doesn't throw, so StartCurrentLocation then always goes
		// on to InitCurrentLocation.
		m_locationData = Spark.Deserialize<LocationData>(Stats.MissionData);
		return true;
	}


	
    /// <summary>
    /// True if the aptdata has been initially loaded
    /// </summary>
    public static bool IsInit { get; private set; }

    /// <summary>
    /// Uses by tons of scripts. It's also used in Raider storage, but it was there long before
    /// </summary>
    public static UnitCollection UnitCollection { get { return DataSync.UnitCollection.WorkingCopy; } }

    /// <summary>
    /// Uses by tons of scripts
    /// </summary>
    public static UserStats Stats { get { return DataSync.UserStats.WorkingCopy; } }

    /// <summary>
    /// Lets callers check whether DataSync has loaded user stats. The Stats property performs no
    /// such check itself.
    /// </summary>
    public static bool StatsLoaded { get { return DataSync.UserStats != null && DataSync.UserStats.WorkingCopy != null; } }

    public static TimerManager.ITimer ResurrectionTimer { get; private set; }

    /// <summary>
    /// Timer to restore ether wind. uses ether wind cooldown.
    /// </summary>
    public static TimerManager.ITimer EtherWindTimer { get; private set; }


    public static void InitTimers()
    {
        string name = "EtherWindTimer";
        // The cooldown length is 60 times etherWindCooldownMin, truncated to an int. For a value
        // of 2.5 the limit is 150.
        int timeLimit = (int)(60f * GameParamStorage.mgCommonParam.etherWindCooldownMin);
        // Each time a full cooldown ends, the timer restarts and grants one point as long as ether
        // wind is below etherWindCap. At the cap it deactivates instead of granting.
        Action onComplete = () =>
        {
            EtherWindTimer.Reset();
            if (Stats.EtherWind < GameParamStorage.mgCommonParam.etherWindCap)
            {
                Stats.EtherWind += 1;
            }
            else
            {
                EtherWindTimer.IsActive = false;
            }
        };
        // Runs on every timer update. Once stats are loaded, the timer stays active only while
        // ether wind is below the cap and a server time has been received. IsActive is written
        // only when that answer changes; before stats load, the state is left untouched.
        Action<TimerManager.ITimer> onUpdate = timer =>
        {
            if (StatsLoaded)
            {
                bool shouldRun = Stats.EtherWind < GameParamStorage.mgCommonParam.etherWindCap && Logic.ServerTimeRequestTask.timeReceived;
                if (shouldRun != timer.IsActive)
                {
                    timer.IsActive = shouldRun;
                }
            }
        };
        EtherWindTimer = TimerManager.AddTimer(name, timeLimit, null, onComplete, onUpdate);
        // The timer starts inactive; onUpdate or OnStatsLoad switch it on once the conditions
        // hold. OnStatsLoad uses EtherWindTimer, so this method has to run before it.
        EtherWindTimer.IsActive = false;
    }

    #endregion User stuff
    #region  Set stats
    /// <summary>
    /// Wipes out all user stats and sets some event handler for them
    /// </summary>
    private static void ResetStats()
    {
        // The player name is set aside before the reset and reapplied after it, so wiping the
        // stats keeps the name.
        Stats.StashPlayerName();
        DataSync.UserStats.Reset(DataSync.ResetMode.SaveRevision);
        // Handlers are attached again because the reset leaves a stats object without them.
        SetStatsEventHandlers();
        Stats.SetPlayerNameForSure();
    }

    /// <summary>
    /// Event handlers for Stat's events
    /// </summary>
    public static void SetStatsEventHandlers()
    {
        // Stats reads DataSync's working copy. If none exists yet, no handlers can be attached and
        // the problem is only logged.
        if (Stats == null)
        {
            Debug.LogError("m_stats is null!");
            return;
        }
        // Taken off first, so stats that already have them don't get them twice.
        Stats.OnResourceChange -= OnResourceChange;
        Stats.OnResourceChange += OnResourceChange;
        Stats.OnLocationExtended -= OnLocationExtended;
        Stats.OnLocationExtended += OnLocationExtended;
        Stats.OnBlockPlaced -= OnBlockPlaced;
        Stats.OnBlockPlaced += OnBlockPlaced;
    }
    #endregion

    public static void Update(float deltaTime)
    {
        // Does nothing until Init has run, so time before that point is not counted toward play
        // time or session length.
        if (!IsInit)
            return;
        Stats.TimeInGame += deltaTime;
        // On the first Update of a run, sessionDuration is still zero, so the previous run's
        // LastSessionDuration is reported before it is overwritten. The value is converted from
        // seconds to minutes: 300 seconds is reported as 5.
        if (sessionDuration == 0.0F)
        {
            PlayHavenHelper.setParameter("last session", Stats.LastSessionDuration / 60.0F);
        }
        
        sessionDuration += deltaTime;
        // LastSessionDuration follows the running session every frame, so whatever is saved last
        // holds this session's length for the next run.
        Stats.LastSessionDuration = sessionDuration;
    }

    /// <summary>
    /// Initializes the user data
    /// </summary>
    public static void Init()
    {
        // Stats must be loaded before this, since it is read without a null check. A restart
        // calls this again with the stats it loaded, which may be new (a reset, a resync, a
        // merge): they get their handlers here too.
        Stats.Init();

        // Server event handlers are added with +=, so this guard stops a second Init from
        // subscribing each handler again and handling every message twice. Stats.Init above still
        // runs on every call.
        if(IsInit)
            return;

        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.PVP_ARENA_REWARD] += OnPvPArenaReward;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.ORDER_VALIDATION_RESPONSE] += OnOrderValidated;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.IOS_RESTORE_RESPONSE] += OnIosRestore;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.ADMIN_GOODS] += OnAdminGoods;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.RESOURCE_CHANGE]  += OnResourceChange;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.ADMIN_CREATURE_GIFT] += OnAdminCreature;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.ADMIN_TUTORIAL_FIX] += OnAdminTutorialFix;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.ADMIN_RESTART] += OnAdminRestart;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.ADMIN_UNLOCK_MISSION] += OnAdminMission;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.ADMIN_SET_LEVEL] += OnAdminSetLevel;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.FRIEND_INVITE] += OnFriendInvite;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.FRIEND_UPDATE] += OnFriendUpdateEvent;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.FRIEND_GIFT] += OnFriendGift;
		EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.CHANGE_CHEATER_STATUS] += OnCheaterStatusChanged;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.CHANGE_PASSIVE_ABILITY] += OnChangePassiveAbility;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.REMOVE_CREATURE] += OnRemovePassiveAbility;
        EtherServerEventsHandler.Handlers[SharedTypes.EVENT_MESSAGE_TYPES.SET_TEST_STATUS] += OnSetStatusMessage;
        
        IsInit = true;
    }

    /// <summary>
    /// Saves all user's data without sending to the server
    /// </summary>
    public static void SaveAll()
    {
		// Writes the location record into Stats (only while inside a location) and then saves
		// local data. Nothing is sent to the server here.
		SaveLocationData();
		LocalData.Save();
    }

    /// <summary>
    /// Resets user appdata and creates a new one.
    /// </summary>
    public static void ResetUserData()
    {
        // Resets stats first, then units, then swaps in a blank LocationData. IsInLocation is left
        // as it is; ClearCampaign clears it after calling this method.
        ResetStats();
        UnitCollection.Reset();
        m_locationData = new LocationData();
        
        LocalData.Instance.ApvpEnemyData = null;
    }

    /// <summary>
    /// Changes the gold counter
    /// </summary>
    private static void ChangeGold(int value)
    {
        // Routes by sign so both stat calls receive a positive amount: -30 becomes
        // DecrResource(GOLD, 30).
        if (value > 0)
        {
            Stats.IncrResource(UserResource.GOLD, value);
        }
        else if (value < 0)
        {
            Stats.DecrResource(UserResource.GOLD, -value);
        }
        //nothing on value = 0;
    }

    /// <summary>
    /// Changes the block counter
    /// </summary>
    private static void ChangeBlocks(int value)
    {
        // The same sign routing as ChangeGold, applied to the block counter.
        if (value > 0)
        {
            Stats.IncrResource(UserResource.BLOCKS, value);
        }
        else if (value < 0)
        {
            Stats.DecrResource(UserResource.BLOCKS, -value);
        }
        //nothing on value = 0;
    }

    /// <summary>
    /// Add a new creature with a given id with the given level
    /// </summary>
    private static void GetCreature(int creatureId, int level)
    {
        UnitDrop.addUnit(creatureId, level);
    }

    /// <summary>
    /// Returns the current amount of gold the user has
    /// </summary>
    private static int GetGold()
    {
        return Stats.Gold;
    }

    /// <summary>
    /// Returns the current amount of blocks the user has
    /// </summary>
    /// <returns></returns>
    private static int GetBlocks()
    {
        return Stats.Blocks;
    }

    /// <summary>
    /// Returns the set of collected creatures for the current user.
    /// Collection is a set of UNITS, each of all other kind and level.
    /// </summary>
    private static HashSet<int> GetCreatures()
    {
        // The set removes duplicates: three units with the same UnitId give one entry. The result
        // tells which kinds of unit are owned, not how many of each.
        var result = new HashSet<int>();

        foreach (var unit in UnitCollection.GetAllUnits(false))
            result.Add(unit.UnitId);

        return result;
    }

    /// <summary>
    /// Returns the name of the map to load when starting a new loation.
    /// </summary>
    private static string GetMapName()
    {
        // Returns the same fixed map name on every call.
        return "world1_1";
    }

    /// <summary>
    /// An immediate-mode debug panel, so it must be drawn during a Unity OnGUI pass. The toggle's
    /// value is kept in blockGeneratorLog between frames, and while it is on, the generator's
    /// DebugLog text is shown.
    /// </summary>
    public static void OnGUI()
    {
        GUILayout.BeginHorizontal();
        GUILayout.Space(100);
        GUILayout.BeginVertical();
        if (GUILayout.Button("+10000 Gold", GUILayout.Height(30)))
        {
            Stats.IncrResource(UserResource.GOLD, 10000);
        }
        blockGeneratorLog = GUILayout.Toggle(blockGeneratorLog, "BlockGenerator Log");
        if (blockGeneratorLog)
        {
            GUILayout.TextArea(WorldGridLogic.WorldBlockGenerator.DebugLog);
        }
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
    }

    public static void OnAdminCreature(PlayerWebEventData _event)
    {
        try
        {
            // A message that is not an AdministratorCreatureGift yields null, and the access that
            // follows throws. The catch logs the error and no unit is added.
            AdministratorCreatureGift gift = _event.deserializeFromBytes() as AdministratorCreatureGift;
            UnitInstance unit = UnitCollection.Add(gift.creature.unitId, gift.creature.unitLvl, true);
            unit.IsEther = gift.creature.isEther;
            // The new unit is saved locally right away, but only when DataSync is ready. Otherwise
            // it stays in memory for now.
            if(DataSync.IsInit)
                DataSync.LocalSaveAll();
        }
        catch (Exception e)
        {
            Debug.LogError("Cant add admin creature.\n" + e);
        }
    }

    public static void OnAdminRestart(PlayerWebEventData _event)
    {
        MetagameGui.OnClickRestartCampaign();
    }

    public static void OnAdminTutorialFix(PlayerWebEventData _event)
    {
        GameTutorial.TryFix();
    }

    public static void OnAdminMission(PlayerWebEventData _event )
    {
        UnlockProgressEventMessage unlockMission = _event.deserializeFromBytes() as UnlockProgressEventMessage;
        // Deserialization happens here. The state changes run in a coroutine on GameCore so they
        // can wait for DataSync.
        GameCore.Instance.StartCoroutine(OnAdminMission_C(unlockMission));
    }

    private static IEnumerator OnAdminMission_C(UnlockProgressEventMessage unlockMission)
    {
        if (unlockMission == null) 
            yield break;
        while(!DataSync.IsInit || DataSync.IsAnyLock) yield return null;
        GameMission mission = StorageBase<GameMission>.Instance.Get(unlockMission.MissionId);
        if (mission != null)
        {
            ReadOnlyCollection<GameMission> missions = GameParamStorage.mainMissions;
            // Walks the main mission list up to, but not including, the target. Every earlier
            // mission is marked completed, and MaxUnlockedMainMissionId ends on the mission just
            // before the target. With the target at index 3, indices 0 to 2 are completed and the
            // max becomes missions[2].Id; a target at index 0 changes neither.
            for (int i = 0; missions[i] != mission; i++)
            {
                //unlocked missions
                if (!Stats.CompletedMissions.Contains(missions[i].Id))
                {
                    Stats.CompletedMissions.Add(missions[i].Id);
                }
                Stats.MaxUnlockedMainMissionId = missions[i].Id;
            }

            // Units that the target mission unlocks are added unless a unit with the same UnitId
            // is already in the list.
            List<UserStats.UnitUnlocked> units = new List<UserStats.UnitUnlocked>(mission.getUnlockedUnits());
            foreach (UserStats.UnitUnlocked unit in units)
            {
                if (Stats.UnlockedUnits.Find(i => i.UnitId == unit.UnitId) == null)
                {
                    Stats.UnlockedUnits.Add(unit);
                }
            }

            // The first tutorial is always marked done. The whole tutorial is marked done only if
            // its completing mission is now among the completed missions.
            Stats.FirstTutorialCompleted = true;
            if (Stats.CompletedMissions.Contains(GameParamStorage.mgCommonParam.TutorialCompleteMissionId))
            {
                Stats.TutorialCompleted = true;
            }
        }
        else
        {
            Debug.LogError("Failed to unlock progress for mission " + unlockMission.MissionId);
        }
    }

    public static void OnAdminSetLevel(PlayerWebEventData _event)
    {
        try
        {
            AdministratorSetLevel message = _event.deserializeFromBytes() as AdministratorSetLevel;
            // Each key and value pair goes to UnitCollection.SetLevel in order. If one pair
            // throws, the pairs already applied stay applied.
            foreach (KeyValuePair<int, int> pair in message.levelsTable)
            {
                UnitCollection.SetLevel(pair.Key, pair.Value);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to set level. Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Handler of cheater's status change.
    /// </summary>
    public static void OnCheaterStatusChanged(PlayerWebEventData _event)
    {
        // This handler has no try/catch, so a message of another type throws out of it rather than
        // being logged.
        SetCheaterStatus msg = _event.deserializeFromBytes() as SetCheaterStatus;
        Stats.IAPViolation = msg.cheaterStatus;
        Debug.Log("Cheater status changed " + msg.cheaterStatus);
    }

    /// <summary>
    /// Server said player that creature got ability from passive ability storage.
    /// </summary>
    /// <param name="_event"></param>
    public static void OnChangePassiveAbility(PlayerWebEventData _event)
    {
        try
        {
            ChangePassiveAbilityMessage serverMessage = _event.deserializeFromBytes() as ChangePassiveAbilityMessage;
            // The unit is looked up by CollectionId among all units returned by
            // GetAllUnits(false). If none matches, the miss is only logged.
            UnitInstance unit = UnitCollection.GetAllUnits(false).FirstOrDefault(x => x.CollectionId == serverMessage.collectionId);

            if (unit != null)
            {
                // Add replaces any ability the unit had with a new one carrying the server's
                // broken flag. Remove clears the ability. Other action types do nothing.
                switch (serverMessage.actionType)
                {
                    case CHANGE_ABILITY_ACTION_TYPE.Add:
                        unit.SetMetagameAbility(new PassiveAbility(serverMessage.abilityId) {Broken = serverMessage.broken});
                        break;
                    case CHANGE_ABILITY_ACTION_TYPE.Remove:
                        unit.SetMetagameAbility(null);
                        break;
                }
            }
            else
            {
                Debug.LogWarning(string.Format("Cant find creature with id: {0} to give passive with id: {1}", serverMessage.collectionId, serverMessage.abilityId));
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to change ability. Error: " + ex.Message);
        }
    }

    public static void OnRemovePassiveAbility(PlayerWebEventData _event)
    {
        try
        {
            RemoveCreatureMessage message = _event.deserializeFromBytes() as RemoveCreatureMessage;
            UnitCollection.Remove(message.collectionId);
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to remove creature" + ex.Message);
        }
    }

    public static void OnSetStatusMessage(PlayerWebEventData _event)
    {
        try
        {
            SetTestStatusMessage message = _event.deserializeFromBytes() as SetTestStatusMessage;
            Stats.ApproveStatus = message.testStatus;
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to set status" + ex.Message);
        }
    }

    #region IAP

/// <summary>
/// Unified log of purchases. Used for both in-app purchases and all other types of purchases (given by administrations, given after pvp) for unified tools analyzing
/// </summary>
/// <param name="goodsPackages">packages purchased or given</param>
/// <param name="timeStamp">time when purchase or gift took place</param>
/// <param name="purchaseSource">source of the purchase or gift</param>
    public static void LogPurchase(List<GoodsPackage> goodsPackages, int timeStamp, PurchaseSource purchaseSource)
    {
        // Stays -1 unless the first package is a consumable not paid with real money. In that case
        // it holds that package's actualCost, which is passed on to the shop log.
        int tierForConsumble = -1;
        // The first package decides everything, so an empty list throws here. Only real-money
        // purchases update the purchase counters and notify the outside trackers.
        if (goodsPackages[0].resourceType == UserResource.REAL_MONEY)
        {
            UserStats stats = Stats;
            // firstPurchaseTs is set only while totalPurchases is still zero, that is, before this
            // purchase has been counted.
            if (stats.totalPurchases == 0)
            {
                stats.firstPurchaseTs = timeStamp;    
            }
            stats.lastPurchaseTs = timeStamp;
            stats.lastPurchaseId = goodsPackages[0].goodsId;
            // totalSpending adds the package tier, so it is a sum of tiers rather than a count of
            // items.
            stats.totalSpending += goodsPackages[0].tier;
            stats.totalPurchases++;

            // Facebook Stuff
            FB.AppEvents.LogPurchase(goodsPackages[0].tier - 0.01f, "USD");

            // AppsFlyer Stuff
            AppsFlyer.TrackEvent(AppsFlyer.TrackingEvent.Payment, goodsPackages[0].tier.ToString());
            AppsFlyer.TrackFirstEventOnlyAuto(AppsFlyer.TrackingEvent.FirstPayment, 0.ToString());

            // PlayHaven stuff
            PlayHavenHelper.trachPurchase(goodsPackages[0], purchaseSource);
            Stats.PurchaseNumber++;

        }
        else if (goodsPackages[0].IsConsumables())
        {
            tierForConsumble = goodsPackages[0].actualCost;
        }

        // Analytics by source. Store purchases, restored iOS purchases, admin gifts and offers log
        // the first package as the headline item and then send every package. Arena and quest
        // rewards pass the whole list in one call. Other sources only log a warning.
        switch (purchaseSource)
        {
            case PurchaseSource.STORE:
		    case PurchaseSource.RESTORED_IOS_TRANSACTION:
		        Kontagent.ShopLog.OnShopItemBought(goodsPackages[0], tierForConsumble);
		        for (int j = 0; j < goodsPackages.Count; j++)
		        {
		            Kontagent.ShopLog.SendGoods(goodsPackages[j]);
		        }
		        break;
		    case PurchaseSource.GIVEN_BY_ADMIN:
		        Kontagent.ShopLog.OnGoodsPackageGivenByAdministration(goodsPackages[0]);
		        for (int j1 = 0; j1 < goodsPackages.Count; j1++)
		        {
		            Kontagent.ShopLog.SendGoods(goodsPackages[j1]);
		        }
		        break;
		    case PurchaseSource.PVP_ARENA_REWARD:
		        Kontagent.ShopLog.OnArenaRewardObtained(goodsPackages);
		        break;
		    case PurchaseSource.GOOGLE_QUEST_REWARD:
		        Kontagent.ShopLog.OnGoogleQuestReward(goodsPackages);
		        break;
		    case PurchaseSource.REGULAR_OFFER:
            case PurchaseSource.DAILY_REWARD:
		    case PurchaseSource.INSUFFICIENT_ETHER_OFFER:
		        Kontagent.ShopLog.OnOfferAccepted(goodsPackages[0], purchaseSource, tierForConsumble);
		        for (int j2 = 0; j2 < goodsPackages.Count; j2++)
		        {
		            Kontagent.ShopLog.SendGoods(goodsPackages[j2]);
		        }
                // Daily rewards also push the daily reward notification after their goods are
                // logged.
                if (purchaseSource == PurchaseSource.DAILY_REWARD)
                {
                    NotificationsCore.PushDailyRewardNotification();
                }
                break;
            default:
                Debug.LogWarning(string.Format("Kontagent log for {0} case not implemented", purchaseSource));
		        break;
	    }
    }

    /// <summary>
    /// Server response for buy request
    /// </summary>
    /// <param name="_event"></param>
    public static void OnOrderValidated(PlayerWebEventData _event)
    {
        try 
        {
            GameCore.Session.ServerEventsManager.eventCheckPeriod =
                10; //We wish to get abusive transactions checks more frequently after the first buy request
            ServerValidationMessage response = _event.deserializeFromBytes() as ServerValidationMessage;
            // In offline mode, the packages are neither unpacked nor counted against the store
            // slot, but the purchase is still logged below.
            if (!response.offlineMode)
            {
                AppStoreProcessor.Instance.Unpack(response.packages);
            }
		
		    // A placeholderId of -1 means the purchase is not tied to a store item state.
		    // Otherwise that state's unitsSold grows by the number of packages: two packages add
		    // 2.
		    if (!response.offlineMode && response.placeholderId != -1)
		    {
		        StoreItemState state = Stats.GetOrCreateStoreItemState(response.placeholderId);
                state.unitsSold += response.packages.Count;
		    }

            LogPurchase(response.packages, response.timeStamp, response.purchaseSource);
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to set level. Error: " + ex.Message);
        }
    }

    public static void OnAdminGoods(PlayerWebEventData _event)
    {
        try
        {
            AdminGoodsGiftMessage response = _event.deserializeFromBytes() as AdminGoodsGiftMessage;
            // Admin goods are queued in Stats.goodsToProcess by goods id, and then the processor
            // is asked to handle pending entries. The goods are granted there, not here.
            Stats.goodsToProcess.Add(new GoodsIdToProcess{goodsId = response.goodsId, goodsSource = PurchaseSource.GIVEN_BY_ADMIN, timeStamp = response.timeStamp});
            AppStoreProcessor.Instance.TryToProcessPendingGoods();
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to get admin goods. Error: " + ex.Message);
        }
    }

    public static void OnPvPArenaReward(PlayerWebEventData _event)
    {
        try
        {
            SharedTypes.PvPArenaRewardMessage response = _event.deserializeFromBytes() as SharedTypes.PvPArenaRewardMessage;
            // The whole reward message is kept in Stats before its goods are queued for
            // processing.
            Stats.LastPvpArenaReward = response;
            Stats.goodsToProcess.Add(new GoodsIdToProcess { goodsId = response.goodsId, goodsSource = PurchaseSource.PVP_ARENA_REWARD, timeStamp = response.timeStamp });
            AppStoreProcessor.Instance.TryToProcessPendingGoods();
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to get OnPvPArenaReward goods. Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Server replies for iOs restore purchase request
    /// </summary>
    /// <param name="_event"></param>
    public static void OnIosRestore(PlayerWebEventData _event)
    {
        try
        {
            RestoreIOSPurchaseMessageResponse response = _event.deserializeFromBytes() as RestoreIOSPurchaseMessageResponse;
            // Restores are queued by shop id rather than goods id, so the processor resolves them
            // differently.
            Stats.goodsToProcess.Add(new GoodsIdToProcess { shopId = response.shopId, goodsSource = PurchaseSource.RESTORED_IOS_TRANSACTION, timeStamp = response.timeStamp });
            AppStoreProcessor.Instance.TryToProcessPendingGoods();
            
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to restore purchase. Error: " + ex.Message);
        }
    }

    /// <summary>
    /// Splits all items of the given packages, in their original order, into mailbox entries of at
    /// most five items each, and returns each entry with its package. For 12 items the chunk sizes
    /// are 5, 5 and 2; for 10 they are 5 and 5; with no items, no entry is made. Each chunk takes
    /// its mailbox name, description and resource type from the first package, so an empty list
    /// throws.
    /// </summary>
    static Dictionary<MailboxEntry, GoodsPackage> AddToMail(List<GoodsPackage> goodsPackages)
    {
        Dictionary<MailboxEntry, GoodsPackage> res = new Dictionary<MailboxEntry, GoodsPackage>();
        var items = new Queue<IGoods>();
		foreach (var package in goodsPackages)
			foreach (var item in package.content)
				items.Enqueue(item);
        var chunks = new List<int>();
        const int chunkSize = 5;
        // The chunk sizes are worked out from the item count before anything is dequeued.
        // Dequeuing later does not change them.
        for (int i = 0; i < items.Count / chunkSize; i ++)
        {
            chunks.Add(chunkSize);
        }
        if (items.Count % chunkSize != 0)
        {
            chunks.Add(items.Count % chunkSize);
        }
        foreach (int chunk in chunks)
        {
            GoodsPackage gp = new GoodsPackage();
            gp.mailboxName = goodsPackages[0].mailboxName;
            gp.mailboxDesc = goodsPackages[0].mailboxDesc;
            gp.resourceType = goodsPackages[0].resourceType;
            for (int i = 0; i < chunk; i++)
            {
                gp.Add(items.Dequeue());
            }
            // Each chunk is serialized into its mailbox entry, and the entry is also added to
            // Stats.MailBox straight away.
            MailboxEntry item = new MailboxEntry { MessageType = MailboxEntry.Type.Goods, serializedData = Spark.Serialize(gp) };
            res.Add(item, gp);
            Stats.MailBox.Add(item);
            
        }
        return res;
    }
    #endregion
    #region Handlers

    private static void OnResourceChange(PlayerWebEventData _event)
    {
        // A message of another type yields null and is ignored without logging.
        ChangeResourceEventMessage msg = _event.deserializeFromBytes() as ChangeResourceEventMessage;

        if (msg != null)
        {
            // A negative change goes to DecrResource as a positive amount. A change of zero falls
            // through to IncrResource.
            if (msg.Change < 0)
            {
                Stats.DecrResource(msg.Resource, -msg.Change);
            }
            else
            {
                Stats.IncrResource(msg.Resource, msg.Change);
            }
        }
    }

    public static void OnFriendUpdateEvent(PlayerWebEventData _event)
    {
        // Only marks friends as out of sync; the event payload is not read.
        GameCore.Session.SocialManager.friendsSynced = false;
    }

    public static void OnFriendInvite(PlayerWebEventData _event)
    {
        FriendInvaiteEventMessage data = _event.deserializeFromBytes() as FriendInvaiteEventMessage;
		if (data == null)
		{
			_log.Error("Event data is null");
			return;
		}
        // Invites and gifts both become mailbox entries built from the sender info. A null payload
        // is logged and skipped.
        Stats.MailBox.Add(new MailboxEntry(MailboxEntry.Type.Invite, data.SenderInfo));
    }

    public static void OnFriendGift(PlayerWebEventData _event)
    {
        FriendGiftEventMessage data = _event.deserializeFromBytes() as FriendGiftEventMessage;
		if (data == null)
		{
			_log.Error("Event data is null");
			return;
		}
		Stats.MailBox.Add(new MailboxEntry(MailboxEntry.Type.Gift, data.SenderInfo));
    }

    #endregion

	#region backend methods

	/// <summary>
	/// Order matters here. The event goes out and units are collected while the player is still in
	/// the location. GetCurrentDebriefingData then fixes the rewarded ability into the location
	/// data. CompleteCurrentLocation reads IsMainQuestComplete and the boss state before it clears
	/// IsInLocation.
	/// </summary>
	public static void OnLocationComplete(bool quit)
	{
        GameCore.Session.globalEventSystem.dispatch(new LocationCompleteEventData(CurrentMissionData.CurrSize, quit), false);
        LootManager.collectAllUnits(false);
        DebriefingData debriefMsg = GetCurrentDebriefingData(quit);
        CompleteCurrentLocation(quit, IsMainQuestComplete, CurrentMissionData.BossState == BossState.NotDefeated);
        MetagameGui.onLocationFinished();
	}

    private static void OnBlockPlaced()
    {
        EoUIRoot.fireUpdateEvent();
    }

    private static void OnExpChange(int delta)
    {
        EoUIRoot.fireUpdateEvent();
    }

    /// <summary>
    /// Stats handler for every resource change. The UI events need an active session. A delta of 0
    /// dispatches a decrease event of 0.
    /// </summary>
    private static void OnResourceChange(UserResource resource, int delta)
    {
        MetagameLocation.UpdateActiveBlockVisibility();
        
        if (GameCore.Session != null)
        {

            if (delta > 0)
            {
                GameCore.Session.globalEventSystem.dispatch(new IncrResourceEventData(resource, delta), false);
            }
            else
            {
                GameCore.Session.globalEventSystem.dispatch(new DecrResourceEventData(resource, -delta), false);
            }
            EoUIRoot.fireUpdateEvent();
        }
        // Running out of lives while the world is in the Building state starts mission completion.
        if (resource == UserResource.LIVES && Stats.Lives <= 0 && EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Building)
        {
            Logic.CompleteMissionTask.start();
        }
    }
    
    private static void OnLocationExtended(int delta)
    {
        MetagameLocation.UpdateActiveBlockVisibility();
        EoUIRoot.fireUpdateEvent();
    }

    /// <summary>
    /// Restores ether wind that was accumulated while the game was not running
    /// </summary>
    public static void OnStatsLoad()
    {
        // Catches up ether wind for the time between the last online save and the current server
        // time. Without a successful cached time request, the timer is simply switched off.
        var timeRequest = Logic.ServerTimeRequestTask.getCachedRequestOrCreate();
        if (timeRequest.state == Logic.ServerTimeRequestTask.State.Success)
        {
            // Estimates the current server time from the cached response: the server time at the
            // request plus the seconds since then. With serverTime 1000 taken at 50 seconds since
            // startup and 80 seconds now, serverNow is 1030.
            int serverNow = timeRequest.serverTime + Mathf.RoundToInt(Time.realtimeSinceStartup) - timeRequest.localTimeSinceStartup;
            // Catch-up runs only when ether wind is enabled and below the cap, and the last online
            // save lies in the past. Otherwise the timer is switched off and onUpdate decides
            // later.
            if (Stats.EtherWindEnabled && Stats.EtherWind < GameParamStorage.mgCommonParam.etherWindCap && Stats.lastSaveOnlineTime > 0 && Stats.lastSaveOnlineTime < serverNow)
            {
                EtherWindTimer.IsActive = true;
                int elapsed = serverNow - Stats.lastSaveOnlineTime;
                // Restores the saved cooldown progress into the timer before any elapsed time is
                // applied.
                EtherWindTimer.CurrentTime = EtherWindTimer.TimeLimit - Stats.EtherWindCooldownTimeLeft;
                // Each pass either finishes the current cooldown, granting one point, or adds the
                // remaining elapsed time to it. Example with 200 seconds left, a 600-second limit
                // and 1000 seconds elapsed: +1 with 800 remaining, +1 with 200 remaining, then the
                // timer advances by 200 and the loop ends. Reaching the cap stops both timer and
                // loop, and any leftover time is dropped.
                while (elapsed > 0)
                {
                    if (EtherWindTimer.TimeLeft <= elapsed)
                    {
                        // The time left is subtracted before the reset, so the remainder is
                        // consumed first and later steps deduct whole cooldowns.
                        elapsed -= EtherWindTimer.TimeLeft;
                        EtherWindTimer.CurrentTime = 0;
                        Stats.IncrResource(UserResource.ETHER_WIND, 1);
                    }
                    else
                    {
                        EtherWindTimer.CurrentTime += elapsed;
                        elapsed = 0;
                    }
                    if (Stats.EtherWind >= GameParamStorage.mgCommonParam.etherWindCap)
                    {
                        EtherWindTimer.IsActive = false;
                        break;
                    }
                }
            }
            else
            {
                EtherWindTimer.IsActive = false;
            }
        }
        else
        {
            EtherWindTimer.IsActive = false;
        }
    }

    /// <summary>
    /// Debug panel toggle state, kept between OnGUI frames.
    /// </summary>
    private static bool blockGeneratorLog;

	#endregion

	#region Mission management

	private static readonly string LOCATIONS_FILE_NAME = "episodes.txt";
	/// <summary>
	/// Builds a new list from the configured predefined locations on every access.
	/// </summary>
	private static List<string> LOCATIONS_PREDEFINED { 
		get { 
			return new List<string>(GameParamStorage.mgCommonParam.predefLocations); 
		} 
	}

	/// <summary>
	/// Returns the current mission data (not necessary corresponding to the current mission).
	/// </summary>
	public static LocationData CurrentMissionData { get { return m_locationData; } }
    /// <summary>
    /// Null when stats are not available; otherwise the mission is looked up by its stored id.
    /// </summary>
    public static GameMission CurrentMission {get {return Stats == null ? null : GameMission.Get(Stats.CurrentMissionId);}}
    public static GameMission LastMission {get {return Stats == null ? null : GameMission.Get(Stats.lastMissionId);}}
    public static GameEpisode CurrentEpisode { get { return CurrentMission == null ? null : CurrentMission.episode;} }
    /// <summary>
    /// True when the current mission is already among the completed ones. HasWorkingCopy is checked
    /// first, so this can be asked before stats exist.
    /// </summary>
    public static bool ReplayCurrentMission { get { return DataSync.UserStats.HasWorkingCopy && CurrentMission != null && Stats.CompletedMissions.Contains(CurrentMission.Id); } }
    public static PassiveAbilityGenerator CurrentPassiveAbilityGenerator { get { return CurrentMission.actualPassiveAbilityGenerator; } }

    /// <summary>
    /// The mission's quest ether reward scaled by the EtherDropQuest coefficient and truncated: 15
    /// times 1.5 gives 22.
    /// </summary>
    public static int QuestEtherReward { get { return (int)(CurrentMission.questEtherReward * GameCoefficients.Instance.EtherDropQuest); } }
    public static int MissionMaxSize { get { return CurrentMissionData.MaxSize; } }
    public static int MissionCurrSize { get { return CurrentMissionData.CurrSize; } }
    /// <summary>
    /// True once CurrSize reaches MaxSize, for example 20 of 20.
    /// </summary>
    public static bool AllBlocksPlaced { get { return MissionCurrSize >= MissionMaxSize; } }
    public static GameMission.QuestType CurrentQuestType
    {
        get
        {
            // Only AB test group B plays the mission's own quest type. Every other group, NONE
            // included, treats quests as Mandatory.
            return CurrentMissionData.ABTestGroup == SharedConsts.ABTestGroup.B ?
                UserData.CurrentMission.questType : GameMission.QuestType.Mandatory;
        }
    }

    public static bool IsCurrentMissionCompleted
    {
        get
        {
            return CurrentMissionState == MissionState.Completed;
        }
    }

    public static bool IsCurrentMissionFailed
    {
        get
        {
            return CurrentMissionState == MissionState.Failed;
        }
    }

    public static bool IsCurrentMissionInProgress
    {
        get
        {
            return CurrentMissionState == MissionState.InProgress;
        }
    }

    public enum MissionState
    {
        InProgress,
        Completed,
        Failed,
        Invalid
    }

    public enum BossState
    {
        None,
        Active,
        Defeated,
        NotDefeated,
        Skipped
    }

    public static MissionState CurrentMissionState
    {
        get
        {
            // Outside a location the state is Invalid, and finished quests decide first.
            // Otherwise, once every block is placed, a Mandatory mission has failed while an
            // Optional one is completed. With 20 of 20 blocks placed and a quest still open,
            // Mandatory gives Failed and Optional gives Completed.
            if (!IsInLocation)
            {
                return MissionState.Invalid;
            }
            if (IsMainQuestComplete)
            {
                return MissionState.Completed;
            }
            switch (CurrentQuestType)
            {
                case GameMission.QuestType.Mandatory:
                    return AllBlocksPlaced ? MissionState.Failed : MissionState.InProgress;
                case GameMission.QuestType.Optional:
                    return AllBlocksPlaced ? MissionState.Completed : MissionState.InProgress;
                default:
                    return MissionState.Invalid;
            }
        }
    }

	public static bool IsMainQuestComplete {
		get {
            // With the test bot on, quests never count as complete. A null quest list does not
            // count as complete, but an empty one does, since no quest fails the loop.
            if (Testing.BotControl.BotEnabled)
                return false;
		    if (CurrentQuests == null)
        		return false;
		    for (int i = 0; i < CurrentQuests.Count; i++)
		    {
				if(CurrentQuests[i].State != QuestState.COMPLETE)
		            return false;
		    }
		    return true;
		}
	}

	public static DebriefingData GetCurrentDebriefingData(bool quitMission = false)
	{
		SettingType setting = CurrentSetting;
		int largestZoneSize = CurrentMissionData.LargestZoneSize;
	    TerrainType largestZoneTerrain = CurrentMissionData.LargestZoneTerrain;
		bool bossQuestFail = CurrentMissionData.BossState == BossState.NotDefeated;
		// Passed requires no failed boss, a Completed mission state and no quit. Anything else is
		// Failed.
		DebriefingData.Type type = (!bossQuestFail && IsCurrentMissionCompleted && !quitMission) ? DebriefingData.Type.Passed : DebriefingData.Type.Failed;

	    // If no valid ability is stored yet, one is chosen from the largest zone's terrain, or
	    // from the setting's first terrain when no zone was recorded. The choice is written back
	    // into the location data, so later calls and saves reuse it.
	    if (CurrentMissionData.OverridenAbility == null || !CurrentMissionData.OverridenAbility.IsValid)
	    {
            var largestZoneTerrain2 = largestZoneTerrain == TerrainType.NONE ? LevelGenerator.getTerrains(setting).First() : largestZoneTerrain;
            CurrentMissionData.OverridenAbility = PassiveAbilityData.GetMetagameAbility(largestZoneTerrain2, UserData.CurrentMission);
	    }
		
		// Any portal on the map marks the stored ability as Broken. The flag is set on the stored
		// object on each call and is not cleared here.
		if(CurrentMissionData.OverridenAbility != null && CurrentMissionData.Portals.Count > 0)
	    {
			CurrentMissionData.OverridenAbility.Broken = true;
	    }
        return new DebriefingData(UserData.CurrentMission, type, setting, CurrentMissionData.UnitsDropped, largestZoneTerrain, largestZoneSize, CurrentMissionData.OverridenAbility);
        
	}

    public static bool IsInLocation
    {
        get { return InLocation; }
        set { InLocation = value; }
    }

    public static SettingType CurrentSetting
    {
        get
        {
            // Without a current mission, the setting reads as MAX_VAL, the same value a fresh
            // LocationData starts with.
            if (CurrentMission == null)
            {
                return SettingType.MAX_VAL;
            }
            return CurrentMissionData.Setting;
        }
    }

    /// <summary>
    /// Read-only result of a mission, built by GetCurrentDebriefingData. Every value is fixed by
    /// the constructor, and only ability does any work when read.
    /// </summary>
    public class DebriefingData
    {
        public enum Type
        {
            Passed, Failed
        }

        private GameMission _mission = null;
        private Type _type = new Type();
        private SettingType _setting = new SettingType();
        private TerrainType _largestZoneTerrain = new TerrainType();
        private int _largestZoneSize = 0;
        private int _unitsDropped = 0;
        private PassiveAbility _overridenAbility = null;

        public DebriefingData()
        {
        }

        public DebriefingData(GameMission mission, Type type, SettingType setting, int unitsDropped, TerrainType largestZoneTerrain, int largestZoneSize, PassiveAbility ability)
        {
            _mission = mission;
            _type = type;
            _setting = setting;
            _largestZoneTerrain = largestZoneTerrain;
            _largestZoneSize = largestZoneSize;
            _unitsDropped = unitsDropped;
            _overridenAbility = ability;
        }

        public GameMission mission { get { return _mission; } }
        public int unitsDropped { get { return _unitsDropped; } }
        public Type type { get { return _type; } }
        public SettingType setting {get {return _setting;} }
        public TerrainType largestZoneTerrain { get { return _largestZoneTerrain; } }
        public int largestZoneSize { get { return _largestZoneSize; } }

        public PassiveAbility ability
        {
            get
            {
                // A failed mission offers no ability. Otherwise a valid stored ability wins; if
                // there is none, an ability is chosen on each read using the same terrain fallback
                // as GetCurrentDebriefingData.
                if (type == Type.Failed)
                {
                    return null;
                }
                if (_overridenAbility != null && _overridenAbility.IsValid)
                    return _overridenAbility;
                var largestZoneTerrain2 = largestZoneTerrain == TerrainType.NONE ? LevelGenerator.getTerrains(setting).First() : largestZoneTerrain;
                return PassiveAbilityData.GetMetagameAbility(largestZoneTerrain2, mission);
            }
        }
    }

    /// <summary>
    /// Structure that holds user's uncompleted level progress data.
    /// </summary>
    public class LocationData
    {
        #region Constructors
        /// <summary>
        /// Clear gives every list a new empty instance and every counter zero, so a new record
        /// never holds null lists.
        /// </summary>
        public LocationData()
        {
            Clear();
        }

        /// <summary>
        /// Clear leaves WeatherState, MissionStartedTime, ExtendedTimes, LifeBoughtTimes,
        /// GotQuestEther, JokerBoughtTimes and LoadBundlesOnFinish as they are. These start at
        /// their defaults only on a new object.
        /// </summary>
        public void Clear()
        {   
            ActiveBlocks = new List<Block>();
            BlocksList = new List<UserData.WorldBlockInfo>();
            PatternBlockList = new List<UserData.PatternBlockInfo>();
            Portals = new List<PortalInfo>();
            Quests = new List<QuestInstance>();
            Logic = new List<LogicInstance>();
            RandomEncounters = false;
            CurrSize = 0;
            MaxSize = 0;
            UnitsDropped = 0;
            EtherWindActive = false;
            AutoCompleted = false;
            EtherEarned = 0;
            LargestZoneSize = 0;
            LargestZoneTerrain = TerrainType.NONE;
            BossState = UserData.BossState.None;
            BossQuestViewed = false;
            OrbIsUsed = false;
            OverridenAbility = null;
            Setting = SettingType.MAX_VAL;
            EnabledFeatures = GameFeature.All;
            JokerCountdown = 0;
            PortalSpawnCountdown = 0;
            TreasureBuildings = new List<TreasureBuilding>();
            DungeonBuildings = new List<DungeonBuilding>();
            BuffBuildings = new List<BuffBuilding>();
            BuildingCooldown = new Dictionary<int, int>();
            ABTestGroup = SharedConsts.ABTestGroup.NONE;
        }
        #endregion

        private List<Block> m_activeBlocks;
        private int m_size;
        private int m_maxSize;
        private List<WorldBlockInfo> m_blocksList;
        private List<PatternBlockInfo> m_patternBlockList;
        private List<PortalInfo> m_portals;
        private List<QuestInstance> m_quests;
        private bool m_randomEncounters;
        private bool m_autoCompleted;
        private int m_etherEarned;
        private List<LogicInstance> m_logic = new List<LogicInstance>();
        private int m_scores;
        private int m_currSize;
        private string m_weatherState;
        private bool m_loadBundlesOnFinish = false;
        private BossState m_bossState;

        private bool m_bossQuestViewed;
        private SettingType m_setting = SettingType.MAX_VAL;
        private TerrainType m_largestZoneTerrain;
        private int m_largestZoneSize;
        private bool m_etherWindActive;
        private int m_unitsDropped;
        private bool m_orbIsUsedUp;
        private PassiveAbility m_overridenAbility = null;
        private DateTime m_missionStartedTime = new DateTime();
        private GameFeature m_enabledFeatures = GameFeature.All;
        private int m_extendedTimes;
        private int m_lifeBoughtTimes;
        private bool m_gotQuestEther;
        private int m_jokerCountdown;
        private int m_jokerBoughtTimes;
        private int m_portalSpawnCountdown;
        private List<TreasureBuilding> m_treasureBuildings = new List<TreasureBuilding>();
        private List<DungeonBuilding> m_dungeonBuildings = new List<DungeonBuilding>();
        private List<BuffBuilding> m_buffBuildings = new List<BuffBuilding>();
        private Dictionary<int, int> m_buildingCooldown = new Dictionary<int, int>();
        private SharedConsts.ABTestGroup m_abTestGroup = SharedConsts.ABTestGroup.NONE;

        #region Properties
        [Spark.Member(1)]
        public List<Block> ActiveBlocks
        {
            get { return m_activeBlocks; }
            set { m_activeBlocks = value; }
        }

        [Spark.Member(2)]
        public List<WorldBlockInfo> BlocksList
        {
            get { return m_blocksList; }
            set { m_blocksList = value; }
        }

        [Spark.Member(3)]
        public List<PatternBlockInfo> PatternBlockList
        {
            get { return m_patternBlockList; }
            set { m_patternBlockList = value; }
        }

        /// <summary>
        /// Compared against NotDefeated by OnLocationComplete and GetCurrentDebriefingData to
        /// decide whether the boss was failed.
        /// </summary>
        [Spark.Member(8)]
        public BossState BossState
        {
            get { return m_bossState; }
            set { m_bossState = value; }
        }

        [Spark.Member(9)]
        public bool BossQuestViewed
        {
            get { return m_bossQuestViewed; }
            set { m_bossQuestViewed = value; }
        }

        [Spark.Member(10)]
        public bool AutoCompleted
        {
            get { return m_autoCompleted; }
            set { m_autoCompleted = value; }
        }

        [Spark.Member(11)]
        public int EtherEarned
        {
            get { return m_etherEarned; }
            set { m_etherEarned = value; }
        }
        [Spark.Member(14)]
        public List<QuestInstance> Quests
        {
            get { return m_quests; }
            set { m_quests = value; }
        }

        [Spark.Member(15)]
        public bool RandomEncounters
        {
            get { return m_randomEncounters; }
            set { m_randomEncounters = value; }
        }

        /// <summary>
        /// Backed by m_size. It changes through OnBlockPlaced and OnBlockRemoved, and
        /// AllBlocksPlaced compares it with MaxSize.
        /// </summary>
        [Spark.Member(16)]
        public int CurrSize
        {
            get { return m_size; }
            set { m_size = value; }
        }

        [Spark.Member(17)]
        public string WeatherState
        {
            get { return m_weatherState; }
            set { m_weatherState = value; }
        }


        [Spark.Member(19)]
        public int LargestZoneSize
        {
            get { return m_largestZoneSize; }
            set { m_largestZoneSize = value; }
        }

        [Spark.Member(20)]
        public TerrainType LargestZoneTerrain
        {
            get { return m_largestZoneTerrain; }
            set { m_largestZoneTerrain = value; }
        }

        [Spark.Member(21)]
        public int UnitsDropped
        {
            get { return m_unitsDropped; }
            set { m_unitsDropped = value; }
        }

        /// <summary>
        /// Set by MgOrbUpgradeUnit and MgOrbEtherReward. Once it is true, both refuse to run again
        /// for this location.
        /// </summary>
        [Spark.Member(23)]
        public bool OrbIsUsed
        {
            get { return m_orbIsUsedUp; }
            set { m_orbIsUsedUp = value; }
        }

        /// <summary>
        /// Filled lazily by GetCurrentDebriefingData, then preferred over a fresh choice by
        /// DebriefingData.ability.
        /// </summary>
        [Spark.Member(25)]
        public PassiveAbility OverridenAbility
        {
            get { return m_overridenAbility; }
            set { m_overridenAbility = value; }
        }
        [Spark.Member(26)]
        public SettingType Setting
        {
            get { return m_setting; }
            set { m_setting = value; }
        }

        [Spark.Member(28)]
        public DateTime MissionStartedTime
        {
            get { return m_missionStartedTime; }
            set { m_missionStartedTime = value; }
        }

        [Spark.Member(29)]
        public List<LogicInstance> Logic
        {
            get { return m_logic; }
            set { m_logic = value; }
        }

        /// <summary>
        /// Taken from the mission at start. InitCurrentLocation may raise it to the mission's size
        /// but never lowers it.
        /// </summary>
        [Spark.Member(30)]
        public int MaxSize
        {
            get { return m_maxSize; }
            set { m_maxSize = value; }
        }

        [Spark.Member(31)]
        public GameFeature EnabledFeatures
        {
            get { return m_enabledFeatures; }
            set { m_enabledFeatures = value; }
        }

        [Spark.Member(32)]
        public int ExtendedTimes
        {
            get { return m_extendedTimes; }
            set { m_extendedTimes = value; }
        }

        [Spark.Member(33)]
        public int LifeBoughtTimes
        {
            get { return m_lifeBoughtTimes; }
            set { m_lifeBoughtTimes = value; }
        }

        [Spark.Member(34)]
        public bool GotQuestEther
        {
            get { return m_gotQuestEther; }
            set { m_gotQuestEther = value; }
        }

        [Spark.Member(35)]
        public bool EtherWindActive
        {
            get { return m_etherWindActive; }
            set { m_etherWindActive = value; }
        }

        [Spark.Member(36)]
        public int JokerCountdown
        {
            get { return m_jokerCountdown; }
            set { m_jokerCountdown = value; }
        }

        [Spark.Member(37)]
        public int JokerBoughtTimes
        {
            get { return m_jokerBoughtTimes; }
            set { m_jokerBoughtTimes = value; }
        }

        [Spark.Member(38)]
        public int PortalSpawnCountdown
        {
            get { return m_portalSpawnCountdown; }
            set { m_portalSpawnCountdown = value; }
        }

        [Spark.Member(39)]
        public List<PortalInfo> Portals
        {
            get { return m_portals; }
            set { m_portals = value; }
        }

        [Spark.Member(43)]
        public Dictionary<int, int> BuildingCooldown
        {
            get { return m_buildingCooldown; }
            set { m_buildingCooldown = value; }
        }

        [Spark.Member(44)]
        public List<TreasureBuilding> TreasureBuildings
        {
            get { return m_treasureBuildings; }
            set { m_treasureBuildings = value; }
        }

        [Spark.Member(45)]
        public List<DungeonBuilding> DungeonBuildings
        {
            get { return m_dungeonBuildings; }
            set { m_dungeonBuildings = value; }
        }

        [Spark.Member(46)]
        public List<BuffBuilding> BuffBuildings
        {
            get { return m_buffBuildings; }
            set { m_buffBuildings = value; }
        }

        [Spark.Member(47)]
        public SharedConsts.ABTestGroup ABTestGroup
        {
            get { return m_abTestGroup; }
            set { m_abTestGroup = value; }
        }
        #endregion
        /// <summary>
        /// Unlike the properties above, this one carries no Spark.Member tag.
        /// </summary>
        public bool LoadBundlesOnFinish
        {
            get
            {
                return m_loadBundlesOnFinish;
            }
            set
            {
                m_loadBundlesOnFinish = value;
            }
        }

        public void OnBlockPlaced()
        {
            // Capped at MissionMaxSize, which UserData reads from the current record rather than
            // from this instance. With MaxSize 20 and CurrSize 20, another placement leaves
            // CurrSize at 20.
            CurrSize = Mathf.Min(CurrSize + 1, UserData.MissionMaxSize);
        }

        public void OnBlockRemoved()
        {
            // Floored at zero: removing a block when CurrSize is 0 leaves it at 0.
            CurrSize = Mathf.Max(CurrSize - 1, 0);
        }

        public void OnWeatherStateChanged(string weather)
        {
            WeatherState = weather;
        }

        /// <summary>
        /// If the mission wasn't completed before returns always true.
        /// Otherwise uses value from the mission settings
        /// </summary>
        public bool CanDropCrystals
        {
            get
            {
                // True on the first play of the current mission; on a replay, the mission's
                // dropCrystalsOnReplay decides. It reads the static Stats and CurrentMission, not
                // this record.
                return !(Stats.CompletedMissions.Contains(CurrentMission.Id)) || CurrentMission.dropCrystalsOnReplay;
            }
        }

        /// <summary>
        /// If the mission wasn't completed before returns always true.
        /// Otherwise uses value from the mission settings
        /// </summary>
        public bool CanDropEtherWind
        {
            get
            {
                // The same rule as CanDropCrystals, using the mission's dropEtherWindOnReplay
                // flag.
                return !(Stats.CompletedMissions.Contains(CurrentMission.Id)) || CurrentMission.dropEtherWindOnReplay;
            }
        }

        /// <summary>
        /// shortcut to get the cooldown for a building
        /// </summary>
        /// <param name="buildingId"></param>
        /// <returns></returns>
        public int GetBuildingCooldown(int buildingId)
        {
            var count = 0;
            // Unknown ids read as 0, the same value as an expired cooldown.
            if (BuildingCooldown.TryGetValue(buildingId, out count))
            {
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Decrements the cooldown for all building by 1.
        /// If the block has no building it does nothing
        /// </summary>
        public void DecrBuildingCountdown()
        {
            // The keys are copied before the loop, so writing values back does not change the
            // collection being enumerated. Each cooldown drops by one and stops at zero: 3 becomes
            // 2, and 0 stays 0.
            var ids = BuildingCooldown.Keys.ToList();
            foreach (var id in ids)
            {
                BuildingCooldown[id] = Math.Max(0, GetBuildingCooldown(id) - 1);
            }
        }

        /// <summary>
        /// shortcut to set the cooldown for a building
        /// </summary>
        /// <param name="buildingId"></param>
        /// <param name="cooldown"></param>
        public void SetBuildingCooldown(int buildingId, int cooldown)
        {
            BuildingCooldown[buildingId] = cooldown;
        }

        public int GetBuildingCount(int buildingId)
        {
            // Counts buildings with this id across all three building kinds together.
            return TreasureBuildings.Count(b => b.BuildingId == buildingId)
                + DungeonBuildings.Count(b => b.BuildingId == buildingId)
                + BuffBuildings.Count(b => b.BuildingId == buildingId);
        }

        public bool checkValid(GameMission mission)
        {
            // Accepts a stored record for a mission only if its setting matches, it has at least
            // one world block, every block corner uses a terrain of that setting, and no world
            // block or portal cell is used twice. Pattern blocks and buildings are not checked.
            if (Setting != mission.setting)
                return false;
            var terrains = LevelGenerator.getTerrains(Setting);
            var usedPositions = new HashSet<GridItemPos>();
            // Remembers each position as it is seen and returns false the second time the same
            // cell comes up.
            Func<GridItemPos, bool> checkPos = p =>
            {
                if (usedPositions.Contains(p))
                    return false;
                usedPositions.Add(p);
                return true;

            };
            if (BlocksList.Count == 0)
                return false;
            foreach (var block in BlocksList)
            {
                if (!terrains.Contains(block.p00) || !terrains.Contains(block.p01) || !terrains.Contains(block.p10) || !terrains.Contains(block.p11))
                    return false;
                if (!checkPos(new GridItemPos(block.X, block.Y)))
                    return false;
            }
            foreach (var portal in Portals)
            {
                // A portal covers a 2 by 2 area. At (4, 7) it claims (4, 7), (5, 7), (5, 6) and
                // (4, 6), and any overlap with a block or another portal rejects the record.
                if (!checkPos(new GridItemPos(portal.X, portal.Y)))
                    return false;
                if (!checkPos(new GridItemPos(portal.X + 1, portal.Y)))
                    return false;
                if (!checkPos(new GridItemPos(portal.X + 1, portal.Y - 1)))
                    return false;
                if (!checkPos(new GridItemPos(portal.X, portal.Y - 1)))
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// starts new campaign
    /// </summary>
    public static void ClearCampaign()
    {
        // Wipes stats, units and the location record, then marks the player as outside any
        // location, so state readers return Invalid.
        ResetUserData();
        IsInLocation = false;
    }


    /// <summary>
    /// starts new location
    /// </summary>
    public static bool StartEventMission(int missionId, int eventId)
    {
        // Event missions store their event id; StartNewMission stores -1 for a regular mission.
        Stats.currentEventId = eventId;
        return _StartNewMission(missionId);
    }

    public static bool StartNewMission(int missionId)
    {
        Stats.currentEventId = -1;
        return _StartNewMission(missionId);
    }

    public static bool RestartCurrentMission()
    {
        // Restarts by building a fresh record for the same mission id. The current event id is
        // kept.
        return _StartNewMission(Stats.CurrentMissionId);
    }

    /// <summary>
    /// Phisically cretae new mission.
    /// </summary>
    private static bool _StartNewMission(int missionId)
    {
        // Builds a fresh record from the mission definition and resets the per-mission stats.
        // Everything up to InitCurrentLocation is applied whether or not the location starts.
        GameMission mission = GameMission.Get(missionId);

        m_locationData = new LocationData();
        m_locationData.Setting = mission.setting;
        m_locationData.MaxSize = mission.maxSize;
        m_locationData.EnabledFeatures = mission.enabledFeatures;
        m_locationData.ABTestGroup = LocalData.Instance.ABTestGroupInfo.group;
        Stats.Gold = mission.startingGold;
        Stats.Lives = mission.NumberOfLives;
        Stats.Jokers = mission.jokerCount;
        Stats.TutorialStage = 0;
        Stats.FirstTutorialCompleted = true;
		Stats.ChestNumber = -1;
		Stats.ChestKeyNumber = -1;
		Battle.ResetChest();

        m_locationData.JokerCountdown = RandomStatic.Next(mission.jokerDropRangeMin, mission.jokerDropRangeMax);
        m_locationData.PortalSpawnCountdown = RandomStatic.Next(mission.portalBlockRangeMin, mission.portalBlockRangeMax);

        // Double drop is bought only when ether wind is enabled for both the player and the game,
        // and the mission has a double drop chance. EtherWindActive records whether the purchase
        // succeeded.
        if (Stats.EtherWindEnabled && GameCore.isFeatureEnabled(GameFeature.EtherWind) && mission.doubleDropChance > 0)
        {
            var receipt = EtherWorldEconomicsManager.getReceipt(EtherWorldEconomicsManager.ItemType.DOUBLE_DROP);
            m_locationData.EtherWindActive = EtherWorldEconomicsManager.buyItem(EtherWorldEconomicsManager.ItemType.DOUBLE_DROP);
        }

        if (!Stats.TutorialCompleted && Stats.CompletedMissions.Contains(GameParamStorage.mgCommonParam.TutorialCompleteMissionId))
        {
            GameTutorial.OnComplete();
        }

        // The layout is chosen with the last used layout id in hand, and the new id is stored for
        // the next choice.
        var blockPreset = LevelGenerator.getBlockPreset(mission, mission.layouts, Stats.LastLayoutId);
        Stats.LastLayoutId = blockPreset.Id;
        foreach (var block in blockPreset.GetWorldBlocksForSetting(mission.setting))
        {
            m_locationData.BlocksList.Add(block);
        }
        m_locationData.RandomEncounters = false;

        m_locationData.ActiveBlocks = new List<Block>();
        // The initial stack is copied in reverse so that AddGridItem, which removes from the end,
        // uses it starting from its first entry. New Block objects are built, so the mission's own
        // blocks are left untouched.
        for (int i = mission.initialStack.Count - 1; i > -1; i--)
        {
            Block stackBlock = mission.initialStack[i];
            m_locationData.ActiveBlocks.Add(new Block(stackBlock.p00, stackBlock.p01, stackBlock.p10, stackBlock.p11));
        }

        m_locationData.Quests = new List<QuestInstance>();

        {
            var questLine = new List<int>(mission.questLine);

            for (int i = 0; i < questLine.Count; i++)
            {
                // A single unknown quest id empties the whole quest line. The mission then starts
                // with no quests, which IsMainQuestComplete counts as complete.
                if (!QuestData.Exist(questLine[i]))
                {
                    _log.Error("Quest with the id {0} doesn't exist", questLine[i]);
                    questLine.Clear();
                    break;
                }
            }

            {
                QuestInstance pQuest = null;
                // Quests are chained: each instance gets the id of the following quest as
                // NextQuestId, and the last keeps its default. For [5, 8, 9], quest 5 points to 8
                // and quest 8 points to 9.
                for (int i = 0; i < questLine.Count; i++)
                {
                    QuestInstance qInstance = QuestData.Get(questLine[i]).getInstance();
                    if (pQuest != null)
                        pQuest.NextQuestId = questLine[i];
                    m_locationData.Quests.Add(qInstance);
                    pQuest = qInstance;
                }

                // The start time is in UTC. InitCurrentLocation pulls it back to now if it lies in
                // the future.
                m_locationData.MissionStartedTime = DateTime.UtcNow;

                m_locationData.Logic = new List<LogicInstance>();
                foreach (int logicId in mission.logicIds)
                {
                    LogicData ld = LogicData.Get(logicId);
                    // Logic ids that have no data are skipped.
                    if (ld != null)
                        m_locationData.Logic.Add(ld.GetInstance());
                }

                Stats.CurrentMissionId = missionId;
                Stats.lastMissionId = missionId;

                Stats.ZoneRewards.Clear();
                foreach (SharedTypes.ZoneReward zoneReward in mission.zoneRewards)
                {
                    Stats.ZoneRewards.Add(zoneReward.Get());
                }

                

                // InitCurrentLocation sets IsInLocation, which SaveLocationData needs, so the save
                // has to come after it.
                bool started = InitCurrentLocation();
                if (started)
                {
                    if (RemoteWebService.IsOnline && LocalApvpPool.NeedUpdate && !LocalApvpPool.IsLock)
                    {
                        LocalApvpPool.GetArmiesFromDB();
                    }

                    SaveLocationData();
                    Kontagent.ProgressLog.OnMissionStarted();
                }

                // Main missions (mainMissionIndex other than -1) are recorded once in
                // ReportedMissions, even when the location did not start.
                if (mission != null && !Stats.ReportedMissions.Contains(mission.Id) && mission.mainMissionIndex != -1)
                    Stats.ReportedMissions.Add(mission.Id);

                if (started)
                {
                    // Checkpoints of stats and units are taken after setup, so LoadCheckpoint
                    // returns to this fresh start.
                    DataSync.UserStats.CreateCheckpoint();
                    DataSync.UnitCollection.CreateCheckpoint();

                    DataSync.LocalSaveAll();
                }

                return started;
            }
        }
    }

    public static void LoadCheckpoint()
    {
        GameCore.PreRestart(true, DataSync.ResetMode.LoadCheckpointOrCreateNew);
        GameCore.Instance.Restart(GameCore.RestartCause.LoadCheckpoint);
    }

    /// <summary>
    /// Completes the current location.
    /// </summary>
    /// <param name="quit"></param>
    public static void CompleteCurrentLocation(bool quit, bool questsCompleted, bool bossFailed)
    {
        // A quit is logged without an outcome; otherwise the quest and boss results are logged.
        if (quit)
        {
            Kontagent.ProgressLog.OnMissionFinished();
        }
        else
        {
            Kontagent.ProgressLog.OnMissionFinished(questsCompleted, !bossFailed);
        }
        // Victory needs a boss that was not failed and either finished quests or an Optional quest
        // type. With quests still open, an Optional mission still counts as won and a Mandatory
        // one does not.
        Boolean victory = (!bossFailed) && (questsCompleted || CurrentQuestType == GameMission.QuestType.Optional);
        IsInLocation = false;
        Stats.OnLocationComplete(quit, victory);
        SaveLocationData();
    }

    /// <summary>
    /// Try to restore the current location from local storage
    /// </summary>
    /// <returns></returns>
    public static bool StartCurrentLocation()
    {
        // The && short-circuits, so a failed load would skip InitCurrentLocation.
        return LoadLocationData() && InitCurrentLocation();
    }

    #region Location Operations
    public static bool IsNextLocationPredefined()
    {
        // True while fewer locations are done than are predefined. With 3 predefined and 2 done it
        // is true; with 3 done it is false.
        return Stats.LocationsDone < LOCATIONS_PREDEFINED.Count;
    }

    /// <summary>
    /// Generates level, sets up global variables
    /// </summary>
    private static bool InitCurrentLocation()
    {
        //Cleanup state for the worldgrid and worldgridgraphics
        EtherWorldCore.shutdown();
		
		// Shuts down the previous world first, then clamps a start time that lies in the future
		// back to now.
		if(m_locationData.MissionStartedTime > DateTime.UtcNow)
			m_locationData.MissionStartedTime = DateTime.UtcNow;

        // MaxSize is only ever raised to the mission's value, so a stored record keeps any larger
        // size it has gained.
        m_locationData.MaxSize = Math.Max(m_locationData.MaxSize, CurrentMission.maxSize);
		LocalData.Instance.MissionMapAmbientSoundType = m_locationData.Setting;

        // Grid items are gathered with their positions in this order: pattern blocks, world
        // blocks, portals, then treasure, dungeon and buff buildings. EtherWorldCore receives them
        // in one load task, together with the queue of blocks still to place.
        List<KeyValuePair<GridItemPos, IGridItem>> loadTasks = new List<KeyValuePair<GridItemPos, IGridItem>>();

        foreach (PatternBlockInfo block in CurrentPatternInfo)
        {
            GridItemPos p = new GridItemPos(block.X, block.Y);
            IGridItem loadtask = WorldGridFactory.CreatePatternBlock(block.PatternId, block.p00, block.p01, block.p10, block.p11);
            loadTasks.Add(new KeyValuePair<GridItemPos, IGridItem>(p, loadtask));
        }

        foreach (var block in CurrentBlocks)
        {
            IGridItem loadtask = WorldGridFactory.CreateWorldBlock(block.p00, block.p01, block.p10, block.p11);
            GridItemPos p = new GridItemPos(block.X, block.Y);
            loadTasks.Add(new KeyValuePair<GridItemPos, IGridItem>(p, loadtask));
        }

        foreach (var portal in CurrentPortals)
        {
            // A portal saved with its army is rebuilt locally; a portal without an army asks the
            // server for one.
            var item = portal.Army != null ? PvpPortal.Create(portal.Army, false) : PvpPortal.CreateAndRequestFromServer(false);
            GridItemPos p = new GridItemPos(portal.X, portal.Y);
            loadTasks.Add(new KeyValuePair<GridItemPos, IGridItem>(p, item));
        }

        foreach (var building in m_locationData.TreasureBuildings)
        {
            loadTasks.Add(new KeyValuePair<GridItemPos, IGridItem>(new GridItemPos(building.X, building.Y), building));
        }
        foreach (var building in m_locationData.DungeonBuildings)
        {
            loadTasks.Add(new KeyValuePair<GridItemPos, IGridItem>(new GridItemPos(building.X, building.Y), building));
        }
        foreach (var building in m_locationData.BuffBuildings)
        {
            loadTasks.Add(new KeyValuePair<GridItemPos, IGridItem>(new GridItemPos(building.X, building.Y), building));
        }
        List<IGridItem> queue = new List<IGridItem>();
        foreach (var block in m_locationData.ActiveBlocks)
        {
            queue.Add(WorldGridFactory.CreateWorldBlock(block.p00, block.p01, block.p10, block.p11));
        }
        EtherWorldCore.addLoadTask(m_locationData.Setting, loadTasks, queue);

        
        List<int> unitIdsToDrop = new List<int>();
        List<int> unitPowersToDrop = new List<int>();
        List<int> unitLevelsToDrop = new List<int>();
        List<int> unitSymbolsToDrop = new List<int>();
        
        // UnitDrop fills the four lists by ref for this mission and the unlocked units, and init
        // receives them in the same order.
        UnitDrop.getUnitDropForMission(CurrentMission, Stats.UnlockedUnits, ref unitIdsToDrop, ref unitPowersToDrop, ref unitLevelsToDrop, ref unitSymbolsToDrop);
        UnitDrop.init(CurrentMission, unitIdsToDrop, unitPowersToDrop, unitLevelsToDrop, unitSymbolsToDrop);

        BattleManager.init();

        // Set last, after world and battle setup, so state readers see Invalid until setup is
        // done.
        IsInLocation = true;

        return true;
    }

    /// <summary>
    /// Add unit to collection that has ability from MG orb.
    /// </summary>
    public static void MgOrbUpgradeUnit(int collectionId)
    {
        // The orb can be used only once per location.
        if (CurrentMissionData.OrbIsUsed)
        {
            _log.Error("Metagame orb is already used");
            return;
        }
        DebriefingData debriefing = GetCurrentDebriefingData(false);
        PassiveAbility ability = debriefing.ability;
        int etherCost = CurrentMission.etherForPassiveAbility;

        if (ability == null)
        {
            Debug.LogError("Couldn't find an ability for " + debriefing.largestZoneTerrain + "; " + debriefing.mission);
        }
        else
        {
            // The unit gets the debriefing ability at the mission's ether price. The log entry is
            // written only when a unit comes back.
            UnitInstance updatedUnit = UnitCollection.SetMetagameAbility(collectionId, ability, etherCost);
            if (updatedUnit != null)
            {
                Kontagent.PassiveAbilityLog.OnPassiveAbilityInserted(updatedUnit, ability);
            }
        }


        // The orb is marked as used even when no ability was found and nothing was applied.
        CurrentMissionData.OrbIsUsed = true;
    }

    public static void MgOrbEtherReward()
    {
        if (CurrentMissionData.OrbIsUsed)
        {
            _log.Error("Metagame orb is already used");
            return;
        }
        DebriefingData debriefing = GetCurrentDebriefingData(false);
        // This option grants the etherForPassiveAbility amount as ether instead of an ability.
        Stats.IncrResource(UserResource.ETHER, CurrentMission.etherForPassiveAbility);
        CurrentMissionData.OrbIsUsed = true;
        Kontagent.PassiveAbilityLog.OnPassiveAbilityDisassembled(CurrentMission.etherForPassiveAbility, debriefing.ability);
    }
    #endregion
    /// <summary>
    /// Starts from copies of baseQuests and overlays currQuests by id. A current quest with the
    /// same goals replaces its copy outright; if its goals differ, only its state is carried over.
    /// A goal count mismatch keeps the base copy, and a current quest whose id is not in baseQuests
    /// is left out. Example: base [1, 2] and current [2, 3] with equal goals for quest 2 give [copy
    /// of 1, current 2].
    /// </summary>
    private static List<QuestInstance> MergeQuests(List<QuestInstance> currQuests, List<QuestInstance> baseQuests)
    {
        List<QuestInstance> res = new List<QuestInstance>();

        foreach (QuestInstance b in baseQuests)
        {
            res.Add(b.getCopy());
        }

        foreach (QuestInstance qi in currQuests)
        {
            int index = res.FindIndex(item => item.Id == qi.Id);
            if (index == -1)
                continue;
            QuestInstance qiToChange = res[index];
            if (qiToChange.Goals.Count != qi.Goals.Count)
                continue;
            bool different = false;

            for (int i = 0; i < qiToChange.Goals.Count; i++)
            {
                if (!qiToChange.Goals[i].IsGoalTheSame(qi.Goals[i]))
                {
                    different = true;
                    break;
                }
            }

            if (different)
                res[index].setStateNoInteraction(qi.State);
            else
                res[index] = qi;
        }

        return res;
    }

    public static List<QuestInstance> CurrentQuests { get { return m_locationData.Quests; } }

    #endregion

    /// <summary>
    /// Stored record of one placed world block: its grid position and the terrain of its four
    /// corners, kept both as Unity-serialized fields and as Spark members.
    /// </summary>
    [Serializable]
    public class WorldBlockInfo
    {
        [UnityEngine.SerializeField]
        private int m_x;
        [UnityEngine.SerializeField]
        private int m_y;
        [UnityEngine.SerializeField]
        private TerrainType m_p00;
        [UnityEngine.SerializeField]
        private TerrainType m_p01;
        [UnityEngine.SerializeField]
        private TerrainType m_p10;
        [UnityEngine.SerializeField]
        private TerrainType m_p11;

        #region Constructors
        public WorldBlockInfo()
        {
        }

        public WorldBlockInfo(int x, int y, TerrainType p00, TerrainType p01, TerrainType p10, TerrainType p11)
        {
            m_x = x;
            m_y = y;
            m_p00 = p00;
            m_p01 = p01;
            m_p10 = p10;
            m_p11 = p11;
        }
        #endregion

        [Spark.Member(1)]
        public int X
        {
            get { return m_x; }
            set { m_x = value; }
        }

        [Spark.Member(2)]
        public int Y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        [Spark.Member(3)]
        public TerrainType p00
        {
            get { return m_p00; }
            set { m_p00 = value; }
        }

        [Spark.Member(4)]
        public TerrainType p01
        {
            get { return m_p01; }
            set { m_p01 = value; }
        }

        [Spark.Member(5)]
        public TerrainType p10
        {
            get { return m_p10; }
            set { m_p10 = value; }
        }

        [Spark.Member(6)]
        public TerrainType p11
        {
            get { return m_p11; }
            set { m_p11 = value; }
        }
    }

    /// <summary>
    /// Same data as WorldBlockInfo plus the pattern id. The setters are private, so code outside
    /// this class sets the values only through the constructor.
    /// </summary>
    public class PatternBlockInfo
    {
        #region Constructors
        public PatternBlockInfo() { }

        public PatternBlockInfo(int patternId, int x, int y, TerrainType p00, TerrainType p01, TerrainType p10, TerrainType p11)
        {
            m_patternId = patternId;
            m_x = x;
            m_y = y;
            m_p00 = p00;
            m_p01 = p01;
            m_p10 = p10;
            m_p11 = p11;
        }
        #endregion

        private int m_patternId;
        private int m_x;
        private int m_y;
        private TerrainType m_p00;
        private TerrainType m_p01;
        private TerrainType m_p10;
        private TerrainType m_p11;

        #region Properties
        [Spark.Member(1)]
        public int PatternId
        {
            get { return m_patternId; }
            private set { m_patternId = value; }
        }

        [Spark.Member(2)]
        public int X
        {
            get { return m_x; }
            private set { m_x = value; }
        }

        [Spark.Member(3)]
        public int Y
        {
            get { return m_y; }
            private set { m_y = value; }
        }

        [Spark.Member(4)]
        public TerrainType p00
        {
            get { return m_p00; }
            private set { m_p00 = value; }
        }

        [Spark.Member(5)]
        public TerrainType p01
        {
            get { return m_p01; }
            private set { m_p01 = value; }
        }

        [Spark.Member(6)]
        public TerrainType p10
        {
            get { return m_p10; }
            private set { m_p10 = value; }
        }

        [Spark.Member(7)]
        public TerrainType p11
        {
            get { return m_p11; }
            private set { m_p11 = value; }
        }
        #endregion
    }

    /// <summary>
    /// Army may be null; in that case InitCurrentLocation asks the server for an army when it
    /// rebuilds the portal.
    /// </summary>
    [Serializable]
    public class PortalInfo
    {
        private int m_x;
        private int m_y;
        private ArmyDescription m_army;

        public PortalInfo()
        {
        }

        public PortalInfo(int x, int y, ArmyDescription army)
        {
            X = x;
            Y = y;
            Army = army;
        }

        [Spark.Member(1)]
        public int X
        {
            get { return m_x; }
            set { m_x = value; }
        }

        [Spark.Member(2)]
        public int Y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        [Spark.Member(3)]
        public ArmyDescription Army
        {
            get { return m_army; }
            set { m_army = value; }
        }
    }
}
