/*
 * Keeps a pool of opponent armies for asynchronous PvP and picks one for each fight. The static
 * constructor creates the single Instance and replaces it with the copy in enemies.bin if that
 * file exists. OnRecieveArmies stores each newly received list and saves it again. GetArmy filters
 * the pool by deck effect, own id and the matchmaking history in UserData.Stats. It then returns
 * either a pooled army or one built by ArmyGenerator, and records the chosen id in that history.
 */
using UnityEngine;
using System.Collections.Generic;
using static SharedConsts;
using SharedTypes;
using IO = System.IO;

public class LocalApvpPool
{
    /// <summary>
    /// Used both as the size a streamed candidate list is padded to and as the count requested from
    /// the server.
    /// </summary>
    private const int MIN_PLAYERS_IN_STREAMED_ARMY_OR_GENERATE_REST = 10;

    #region Instance
    [Spark.Member(1)]
    private List<ArmyDescription> m_armies = new List<ArmyDescription>();
    private static readonly string FullDataPath = string.Format("{0}/{1}", GameCore.persistentDataPath, "enemies.bin");
    private static LocalApvpPool Instance = null;

    static LocalApvpPool()
    {
        if (Instance != null)
        {
            Debug.LogWarning ("LocalApvpPool already exist");
            return;
        }
        Instance = new LocalApvpPool();
        Load();
    }

    #region static helpers
    public static bool NeedUpdate
    {
        // True when a mission is active and the pool is either empty or was last filled for
        // another mission; LastMissionId only changes in the GetArmiesFromDB callback.
        get { return UserData.CurrentMission != null && (Instance.m_armies.Count == 0 || LastMissionId != UserData.CurrentMission.Id);}
    }
    private static int LastMissionId = 0;

    public static bool UseStreamedPlayers
    {
        get { return true; }
    }

    /// <summary>
    /// Id of the army the non-streamed branch returned last; the next pick in that branch avoids
    /// it.
    /// </summary>
    private static uint m_lastArmyId = 0;
    /// <summary>
    /// Round-robin position in the streamed candidate list; it grows by one per pick and resets to
    /// 0 once it reaches the list length.
    /// </summary>
    private static int _offsetInPvp = 0;

    /// <summary>
    /// Set while a GetArmiesFromDB request is pending, so a second request is refused.
    /// </summary>
    public static bool IsLock
    {
        get;
        private set;
    }
    
    public static bool LoadRealPlayersOnly //загружает только реальных игроков, фантомов не грузит
    {
        get;
        set;
    }
    
    public static int EnemyCount
    {
        get { return Instance.m_armies.Count; }
    }
    #endregion

    public static ArmyDescription GetGeneratedArmyNormalPvP(bool tutorial = false)
    {
        // Without a current chest the streak is 0; otherwise it is one less than
        // Battle.CurrentStreak, so 3 becomes 2.
        int streak = Battle.CurrentChest == null ? 0 : (Battle.CurrentStreak - 1);
        int minEnemyEffect = RatingProcessor.getEnemyMinEffect(UserData.Stats.CurrentMissionId, UserData.Stats.PvPIntervalType, streak);
        int maxEnemyEffect = RatingProcessor.getEnemyMaxEffect(UserData.Stats.CurrentMissionId, UserData.Stats.PvPIntervalType, streak);

        return GetGeneratedArmy(minEnemyEffect, maxEnemyEffect, tutorial);
    }

    /// <summary>
    /// Builds a new army. The target effect is minEnemyEffect plus RandomStatic.Next(max - min), so
    /// 100 and 150 draw from Next(50). The mission matching that effect selects the generator,
    /// which is limited to the initial pack for tutorials, and the army gets a generated name.
    /// </summary>
    public static ArmyDescription GetGeneratedArmy(int minEnemyEffect, int maxEnemyEffect, bool tutorial = false)
    {
        int rnd = RandomStatic.Next(maxEnemyEffect - minEnemyEffect);
        int enemyEffect = minEnemyEffect + rnd;

        int missionId = ArmyGenerator.getMissionIdForEffect(enemyEffect);

        ArmyGenerator armyGenerator = null;
        if (tutorial)
        {
            armyGenerator = ArmyGenerator.createGeneratorForMissionOnlyInitialPack(GameMission.Get(missionId));
        }
        else
        {
            armyGenerator = ArmyGenerator.createGeneratorForMission(GameMission.Get(missionId));
        }

        var army = new ArmyDescription();
        army.deck = armyGenerator.getArmyInstByEffect(enemyEffect);

        army.armyName = Social.SocialNetworkUserData.GenerateName();
        return army;
    }

    private static void GetStreamedArmy()
    {
    }

    public static ArmyDescription GetArmyPortalPvP()
    {
        var deckEffect = UserData.UnitCollection.GetDeckEffectForInvasion();

        // Picks the weak portal interval when RandomStatic.Next(2) returns 1 and the strong one
        // otherwise; both intervals are shifted by the player's invasion deck effect.
        if (RandomStatic.Next(2) == 1)
            return GetArmy(UserData.CurrentMission.agressorPortalWeakInterval.minValue + deckEffect, UserData.CurrentMission.agressorPortalWeakInterval.maxValue + deckEffect);
        else
            return GetArmy(UserData.CurrentMission.agressorPortalStrongInterval.minValue + deckEffect, UserData.CurrentMission.agressorPortalStrongInterval.maxValue + deckEffect);

    }

    public static ArmyDescription GetArmyDungeon()
    {
        var deckEffect = UserData.UnitCollection.GetDeckEffectForInvasion();
        // Same weak-or-strong choice as GetArmyPortalPvP, using the dungeon intervals.
        if (RandomStatic.Next(2) == 1)
            return GetArmy(UserData.CurrentMission.dungeonWeakInterval.minValue + deckEffect, UserData.CurrentMission.dungeonWeakInterval.maxValue + deckEffect);
        else
            return GetArmy(UserData.CurrentMission.dungeonStrongInterval.minValue + deckEffect, UserData.CurrentMission.dungeonStrongInterval.maxValue + deckEffect);
    }

    public static ArmyDescription GetArmyNormalPvP()
    {
        int streak = Battle.CurrentChest == null ? 0 : (Battle.CurrentStreak - 1);
        int minEnemyEffect = RatingProcessor.getEnemyMinEffect(UserData.Stats.CurrentMissionId, UserData.Stats.PvPIntervalType, streak);
        int maxEnemyEffect = RatingProcessor.getEnemyMaxEffect(UserData.Stats.CurrentMissionId, UserData.Stats.PvPIntervalType, streak);

        return GetArmy(minEnemyEffect, maxEnemyEffect);
    }

    public static  ArmyDescription GetArmy(int minEnemyEffect, int maxEnemyEffect)
    {
        // Raises max to min when the range is inverted, so 200 and 150 become 200 and 200.
        maxEnemyEffect = Mathf.Max(minEnemyEffect, maxEnemyEffect);

        // A negative history length turns trimming off; otherwise the oldest entries at index 0
        // are dropped until the count fits.
        if (GameParamStorage.btlRatingParam.historyLength >= 0) 
        {
			while (UserData.Stats.PvpMatchmakingHistory.Count > GameParamStorage.btlRatingParam.historyLength) {
				UserData.Stats.PvpMatchmakingHistory.RemoveAt(0);
			}	
		}
        
        List<ArmyDescription> goodArmyList = new List<ArmyDescription>();

        if (UseStreamedPlayers)
        {            
            // A non-null list replaces the pool and is saved through OnRecieveArmies. A null list
            // empties the pool, so the fallback at the end generates an army.
            List<ArmyDescription> rsp = RemoteWebService.GetStreamedArmiesListForMissionId(UserData.Stats.CurrentMissionId);
            if (rsp != null)
            {
                OnRecieveArmies(rsp);
                Debug.Log("Get army uses Streaming, count : " + rsp.Count);
                if (rsp.Count > 0)
                {
                    Instance.m_armies = rsp;
                }
            }
            else
            {
                Instance.m_armies.Clear();
                Debug.Log("GetStreamedArmies returns null for : " + UserData.Stats.CurrentMissionId);
            }
        }
        else 
        {
            if (Instance.m_armies.Count == 0)
            {
                // uint.MaxValue is the history entry recorded whenever a generated opponent is
                // returned.
                UserData.Stats.PvpMatchmakingHistory.Add(uint.MaxValue);
                return GetGeneratedArmy(minEnemyEffect, maxEnemyEffect);
            }
        }

        foreach (var item in Instance.m_armies)
        {
            // Skips null entries, the player's own army, armies already in the kept history, and
            // decks whose effect lies outside the inclusive range.
            if ((item == null) || (item.armyId == GameCore.clientId)) continue;

            if (UserData.Stats.PvpMatchmakingHistory.Contains(item.armyId)) {
				continue;
			}
			int currentEnemyEffect = RatingProcessor.calcEffect(item.deck);
            if (currentEnemyEffect >= minEnemyEffect && currentEnemyEffect <= maxEnemyEffect)
                goodArmyList.Add(item);
        }

        PassiveAbilityGenerator paGenerator = UserData.CurrentPassiveAbilityGenerator;
        SettingType setting = UserData.CurrentMissionData.Setting;

        if (UseStreamedPlayers)
        {
            if (goodArmyList.Count > 0)
            {
                // Pads the list to ten candidates with generated armies: 3 matches get 7 generated
                // ones appended after them.
                if (goodArmyList.Count < MIN_PLAYERS_IN_STREAMED_ARMY_OR_GENERATE_REST)
                {
                    int armisToGenerate = MIN_PLAYERS_IN_STREAMED_ARMY_OR_GENERATE_REST - goodArmyList.Count;

                    while (armisToGenerate-- > 0)
                    {
                        goodArmyList.Add(GetGeneratedArmy(minEnemyEffect, maxEnemyEffect));
                    }
                }

                int offsetInPvpBackup = _offsetInPvp;

                // Wraps the round-robin offset when the list is shorter than the offset, so offset
                // 12 with 10 candidates restarts at 0.
                if (offsetInPvpBackup >= goodArmyList.Count)
                {
                    offsetInPvpBackup = 0;
                    _offsetInPvp = 0;
                }

                // When the mission asks for it, each unit of the chosen deck gets a passive
                // ability generated for the mission setting.
                if (UserData.CurrentMission.generatePassiveAbilitiesForEnemies)
                {
                    foreach (UnitInstance unit in goodArmyList[offsetInPvpBackup].deck)
                        unit.SetMetagameAbility(paGenerator.Generate(setting));
                }

                _offsetInPvp++;
                UserData.Stats.PvpMatchmakingHistory.Add(goodArmyList[offsetInPvpBackup].armyId);

                return goodArmyList[offsetInPvpBackup];
            }
        }
        else
        {
            // Starts at a random index and searches forward, then backward from just before that
            // index, for the first army other than m_lastArmyId; an empty list skips both loops.
            int rnd = RandomStatic.Next(goodArmyList.Count);
            for (int i = rnd; i < goodArmyList.Count; i++)
            {
                if (goodArmyList[i].armyId != m_lastArmyId)
                {
                    if (UserData.CurrentMission.generatePassiveAbilitiesForEnemies)
                    {
                        foreach (UnitInstance unit in goodArmyList[i].deck)
                            unit.SetMetagameAbility(paGenerator.Generate(setting));
                    }

                    m_lastArmyId = goodArmyList[i].armyId;
                    UserData.Stats.PvpMatchmakingHistory.Add(goodArmyList[i].armyId);

                    return goodArmyList[i];
                }
            }

            for (int i = rnd - 1; i > -1 ; i--)
            {
                if (goodArmyList[i].armyId != m_lastArmyId)
                {
                    if (UserData.CurrentMission.generatePassiveAbilitiesForEnemies)
                    {
                        foreach (UnitInstance unit in goodArmyList[i].deck)
                            unit.SetMetagameAbility(paGenerator.Generate(setting));
                    }

                    UserData.Stats.PvpMatchmakingHistory.Add(goodArmyList[i].armyId);
                    m_lastArmyId = goodArmyList[i].armyId;
                    return goodArmyList[i];
                }
            }
        }

        // Reached when no candidate fits in either branch: the history gets uint.MaxValue and a
        // new army is built.
        UserData.Stats.PvpMatchmakingHistory.Add(uint.MaxValue);
        return GetGeneratedArmy(minEnemyEffect, maxEnemyEffect);
    }

    /// <summary>
    /// Requests armies from the PvP server for the current mission, honouring LoadRealPlayersOnly.
    /// It returns at once while UseStreamedPlayers is true or while a request is pending.
    /// </summary>
    public static void GetArmiesFromDB()
    {
        if (UseStreamedPlayers) return;

        if (IsLock)
        {
            Debug.LogError("LocalApvpPool already locked");
            return;
        }

        IsLock = true;

        PvPManagerProxy.remoteInstance.GetSetForApvp(
            UserData.Stats.CurrentMissionId, 
            MIN_PLAYERS_IN_STREAMED_ARMY_OR_GENERATE_REST, 
            4,
            0,
            LoadRealPlayersOnly, 
            delegate(List<ArmyDescription> armies, ServerResponseCodes status) 
            {
                // The lock is cleared for every status. Only OK stores the list, and LastMissionId
                // is updated only when that list is non-empty.
                IsLock = false;
                
                switch (status)
                {
                    case ServerResponseCodes.OK:
                        if (armies != null && armies.Count != 0)
                        {
                            LastMissionId = UserData.CurrentMission.Id;
                        }
                        OnRecieveArmies(armies);
                        break;
                        
                    default:
                        Debug.LogWarning("Recieve armies for aPvp failed (offline)");
                        break;
                }
            });
}

    private static void OnRecieveArmies(List<ArmyDescription> armies)
    {
        // Null leaves the pool untouched; any other list, even an empty one, replaces the pool and
        // is written to enemies.bin.
        if (armies == null) return;
        
        Instance.m_armies = armies;
        Debug.Log(string.Format("Recieve aPvpArmy: Count = {0}", armies.Count));
        Save ();
    }
    
    /// <summary>
    /// Serializes the whole Instance with Spark and replaces the file.
    /// </summary>
    private static void Save()
    {
        using (IO.FileStream fs = IO.File.Create(FullDataPath))
        {
            byte[] serData = Spark.Serialize(Instance);
            fs.Write(serData, 0, serData.Length);
        }
    }

    private static void Load ()
    {
        if (!IO.File.Exists (FullDataPath)) 
        {
            Debug.LogWarning("LocalApvpPool: local file not exist ");
            return;
        }

        using (IO.FileStream fs = IO.File.OpenRead(FullDataPath))
        {
            byte[] serData = new byte[fs.Length];
            fs.Read(serData, 0, serData.Length);
            
            try
            {
                // If deserializing fails, the freshly constructed Instance is kept; the finally
                // block replaces a null army list with an empty one.
                Instance = Spark.Deserialize<LocalApvpPool>(serData);
            }
            catch (System.Exception e)
            {
                Debug.LogError("Deserialize LocalApvpPool failed: " + e.Message);
            }
            finally
            {
                if (Instance.m_armies == null) 
                    Instance.m_armies = new List<ArmyDescription>();
            }
        }
    }
    #endregion
}
