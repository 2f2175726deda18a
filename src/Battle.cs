/*
 * Keeps the state of the one battle currently in progress in static fields and moves it through
 * Idle, WaitForStart, Run and WaitForEnd. The Enter methods build an aggressor and one or more
 * defenders, then call EnterArena, which checks them and sets WaitForStart. StartBattle switches
 * to Run. OnBattleFinished either advances a multi-wave boss fight to its next defender or applies
 * the result through ProcessBattleResult. ExitToMetagame and RetreatFromBriefing set WaitForEnd
 * and unload the arena, and End returns to Idle and hands the BattleResult to its caller.
 * Alongside this it tracks the PvP chest streak (mirrored into UserData.Stats), draft counters and
 * effects, and a per-enemy cache of glyph spawn queues.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Common;
using Veltelix.Battle;
using Veltelix.BattleLogic;
using Veltelix.Common;
using UnityEngine;
using EtherGUI;
using Ether;
using Ether.Events;
using Audio;
using static Kontagent;
using Logic;
using SharedTypes;
using BattleType = Veltelix.Battle.BattleType;

using Debug=UnityEngine.Debug;

/// <summary>
/// Every field is static, so the class holds one battle at a time. Each Enter call overwrites the
/// previous battle's heroes, type and result.
/// </summary>
public static class Battle
{
    /// <summary>
    /// Lifecycle order. EnterArena moves Idle to WaitForStart, StartBattle moves WaitForStart to
    /// Run, ExitToMetagame or RetreatFromBriefing set WaitForEnd, and End returns to Idle. Most
    /// public methods log a warning and do nothing when called in the wrong state.
    /// </summary>
    public enum StateType
    {
        Idle,
        WaitForStart,
        Run,
        WaitForEnd
    }
    
    /// <summary>
    /// Created by CreateArenaMain and destroyed and set to null by LoadMetagame. OnDefenderChanged
    /// does nothing while it is null.
    /// </summary>
    public static ArenaMain arenaMain = null;

    public static readonly int UPKEEP_COST = 1;
    /// <summary>
    /// Callback saved by a PvP RepickDefender call. OnEnemyRepicked invokes it once the new enemy
    /// arrives and reuses it when the player retries after a connection error.
    /// </summary>
    private static Action<BattleHero> onEnemyRepicked = null;

#region Variables
    private static StateType m_state = StateType.Idle;
    
    private static BattleHero m_agressor = null;
    private static List<BattleHero> m_defenders = new List<BattleHero>();
    /// <summary>
    /// Index into m_defenders of the opponent being fought. Only a boss or custom-boss victory
    /// advances it. EnterArena, Restart and OnEnemyRepicked reset it to 0.
    /// </summary>
    private static int m_defenderIdx = 0;
    
    /// <summary>
    /// Null while no outcome exists. A retreat from the briefing leaves it null, so End then passes
    /// null to its callback and GetBattleResult returns null.
    /// </summary>
    private static BattleEndType? m_result = null;
    
    private static BattleType m_type = BattleType.Unknown;
    private static bool m_reversable = true;
    
    /// <summary>
    /// Filled by ExitToMetagame and copied into every BattleResult built by GetBattleResult.
    /// </summary>
    private static float m_duration = 0;
    private static int m_roundCount = 1;

    private static int m_bossId = 0;
    
    private static bool m_showBriefingInBossBattle = false;
    
    /// <summary>
    /// Id of the enemy whose glyph queue was most recently handed out or replaced. It is set to -1
    /// when a battle finishes.
    /// </summary>
    private static int m_lastEnemyId = int.MinValue;
    private static ChestState m_currentChest = null;
    /// <summary>
    /// Replaced by EnterDungeon. On a dungeon victory it is passed to ChestState.createForDungeon.
    /// </summary>
    private static List<ChestData.RewardResource.Instance> m_dungeonReward = new List<ChestData.RewardResource.Instance>();
    /// <summary>
    /// Glyph spawn queues cached by enemy id, so repeated requests for the same enemy see the same
    /// sequence. Cleared in OnBattleFinished.
    /// </summary>
    private static Dictionary<int, List<GlyphSpawnInfo>> m_glyphSpawnQueueByArmyId = new Dictionary<int, List<GlyphSpawnInfo>>();

    /// <summary>
    /// Read by StartNextPvPBattle, which creates a fresh chest when this is set and no chest
    /// exists.
    /// </summary>
    private static bool m_firstChest = false;

    /// <summary>
    /// Set from the current Unix time when a draft run starts, so it identifies the run.
    /// </summary>
    private static int m_draftSequenceId = 0;
    private static int m_draftCount = 0;
    /// <summary>
    /// Drawn at random between the draft parameters' min and max when a draft starts. The defender
    /// effect starts equal to it; only the defender effect grows after draft victories.
    /// </summary>
    private static int m_draftAgressorEffect = 0;
    private static int m_draftDefenderEffect = 0;
    /// <summary>
    /// Heroes discarded by draft repicks, in repick order. Both lists are cleared when a draft
    /// starts and before each following draft battle.
    /// </summary>
    private static List<BattleHero> m_draftRepickedAgressors = new List<BattleHero>();
    private static List<BattleHero> m_draftRepickedDefenders = new List<BattleHero>();
#endregion
    
#region Properties
    public static int BossId { get { return m_bossId; } }
    public static GameMission CustomBossMission { get; private set; }
    public static int DefenderIndx { get { return m_defenderIdx; } }
    public static int DefenderCount { get { return m_defenders.Count; } }
    public static IEnumerable<ChestData.RewardResource.Instance> dungeonReward { get { return m_dungeonReward; } }
    public static StateType State { get { return m_state; } }
    public static BattleType Type { get { return m_type; } }
    
    public static BattleReward VictoryReward { get { return GetVictoryReward(); } }
    public static BattleReward DefeatReward  { get { return GetDefeatReward();  } }
    
    public static bool FirstChest { get { return m_firstChest; } }
    public static bool FirstChest100 { get; set; }

    /// <summary>
    /// True only until the first boss wave has been beaten, because only wave victories move
    /// m_defenderIdx past 0.
    /// </summary>
    public static bool ShowRewards { get { return m_defenderIdx == 0; } }
    /// <summary>
    /// Retreat is offered only if the battle was entered as reversable and no wave has been won
    /// yet.
    /// </summary>
    public static bool Reversable { get { return m_reversable && m_defenderIdx == 0; } }
    
    public static int BattlesTotal    { get { return m_defenders.Count; } }
    public static int BattlesFinished { get { return m_defenderIdx;     } }

    public static BattleHero Agressor { get { return m_agressor; } }
    /// <summary>
    /// A read-only wrapper over the live list, so later repicks that change the list are visible
    /// through it.
    /// </summary>
    public static ReadOnlyCollection<BattleHero> Defenders { get { return m_defenders.AsReadOnly(); } }
    
    public static int DraftSequenceId          { get { return m_draftSequenceId;               } }
    public static int DraftBattleCount         { get { return m_draftCount;                    } }
    public static int DraftAgressorEffect      { get { return m_draftAgressorEffect;           } }
    public static int DraftDefenderEffect      { get { return m_draftDefenderEffect;           } }
    public static ReadOnlyCollection<BattleHero> DraftRepickedDefenders { get { return m_draftRepickedDefenders.AsReadOnly(); } }
    public static ReadOnlyCollection<BattleHero>  DraftRepickedAgressor { get { return m_draftRepickedAgressors.AsReadOnly(); } }
    
    /// <summary>
    /// Setting the chest also mirrors it into UserData.Stats. A non-boss chest gets handlers that
    /// write its number and key count back and save locally on every change. A boss chest gets
    /// empty handlers, so it never touches the stored streak. Null stores -1 for both values.
    /// </summary>
    public static ChestState CurrentChest
    {
        get { return m_currentChest; }
        private set
        {
            m_currentChest = value;
            if ( m_currentChest != null )
            {
                if ( !m_currentChest.isBossChest )
                {
                    UserData.Stats.ChestNumber    = value.number;
                    UserData.Stats.ChestKeyNumber = value.currentKeys;

                    m_currentChest.NumberChangedEvent = () =>
                                                        {
                                                            UserData.Stats.ChestNumber = m_currentChest.number;
                                                            DataSync.LocalSaveAll();
                                                        };
                    m_currentChest.KeyChangedEvent = () =>
                                                     {
                                                         // A key count outside 0..maxKeys-1, including a full
                                                         // chest, is stored as -1. EnterArenaPvP treats a
                                                         // negative stored count as "start a new ChestState"
                                                         // instead of restoring this one.
                                                         UserData.Stats.ChestKeyNumber = ( m_currentChest.currentKeys < 0 || m_currentChest.currentKeys >= ChestState.maxKeys ) ? -1 : m_currentChest.currentKeys;
                                                         DataSync.LocalSaveAll();
                                                     };
                    // Runs the key handler once right away, so the -1 normalisation and the local
                    // save apply as soon as the chest is assigned.
                    m_currentChest.KeyChangedEvent();
                }
                else
                {
                    m_currentChest.NumberChangedEvent = () => {};
                    m_currentChest.KeyChangedEvent = () => {};
                }
            }
            else
            {
                UserData.Stats.ChestNumber    = -1;
                UserData.Stats.ChestKeyNumber = -1;
            }
        }
    }

    public static int CurrentStreak
    {
        // Streak = chest number × maxKeys + keys, plus 1 unless the chest is full. For example, if
        // maxKeys were 5: chest 2 with 3 keys gives 10+3+1=14, and chest 2 with 5 keys gives
        // 10+5+0=15.
        get { return CurrentChest == null ? 0 : CurrentChest.number * ChestState.maxKeys + CurrentChest.currentKeys + ( CurrentChest.currentKeys >= ChestState.maxKeys ? 0 : 1 ); }
    }
    
    public static void ResetChest()
    {
        CurrentChest = null;
    }
#endregion

    /// <summary>
    /// Only resets the state. Heroes, chest and caches keep their values.
    /// </summary>
    public static void Shutdown()
    {
        m_state = StateType.Idle;
    }

    /// <summary>
    /// Builds the reward for a won battle from m_type. Boss returns the boss data's own reward
    /// object, or null when the boss id is unknown. Types with no case, such as Draft, CustomBoss
    /// and Dungeon, return an empty reward.
    /// </summary>
    public static BattleReward GetVictoryReward()
    {
        BattleReward rewardObj = new BattleReward();
        
        switch(m_type)
        {
            case BattleType.Boss:
                BossData bossData = BossData.Get(m_bossId);
                if(bossData == null)
                {
                    Debug.LogError("Can't find boss data " + m_bossId);
                    return null;
                }
                return bossData.GetReward(UserData.CurrentMission);
            
            case BattleType.PvP:
                // Base gold is the mission's PvP win gold times a global coefficient, truncated to
                // int by the cast.
                rewardObj.AddGold((int)(UserData.CurrentMission.pvpVictoryGoldReward * GameCoefficients.Instance.BattleGoldBaseReward));
                if ( CurrentChest != null )
                {
                    // Unlike CurrentStreak, this always adds 1, even when the chest already holds
                    // all keys. The streak curve then maps the value to bonus gold, which is
                    // scaled and truncated again.
                    int streak = CurrentChest.number * ChestState.maxKeys + CurrentChest.currentKeys + 1;
                    rewardObj.AddGold((int)( GameParamStorage.btlRewardParam.streakToGoldReward.evaluateAndRoundToInt(streak) * GameCoefficients.Instance.BattleGoldStreakReward ));
                }
            break;
            case BattleType.RatingPvP:
            {
                int playerLeagueId = ArenaPvPManager.arenaInfo.playerLeagueId;
                LeagueInfo leagueInfo = ArenaPvPManager.leagueData.leagues.Find(x => x.Id == playerLeagueId);
                // If the player's league id is not found in the league list, the win is worth a
                // single PvP point.
                if(leagueInfo == null)
                {
                    rewardObj.AddPvPPoints(1);
                }
                else
                {
                    rewardObj.AddPvPPoints(leagueInfo.pvpPoints);
                }
            }
            break;
            case BattleType.PortalPvP:
                rewardObj.AddResource(GameParamStorage.btlCaptureParam.portalCurrency, (int)(UserData.CurrentMission.agressorPortalReward * GameCoefficients.Instance.AgressorPortalResource));
            break;
        }
        
        return rewardObj;
    }
    
    /// <summary>
    /// Only PvP pays anything on defeat: the mission's fixed defeat gold, with no coefficient.
    /// Every other type returns an empty reward.
    /// </summary>
    public static BattleReward GetDefeatReward()
    {
        BattleReward rewardObj = new BattleReward();
        
        switch (m_type)
        {
            case BattleType.PvP:
                rewardObj.AddGold(UserData.CurrentMission.pvpDefeatGoldReward);
                break;
        }
        
        return rewardObj;
    }
    
    /// <summary>
    /// Chooses the glyph generator in this order. Boss and custom-boss fights use the boss data's
    /// generator, and fall through to the mission when the boss id is unknown. Rating PvP always
    /// gets a default generator. Everything else uses the current mission's generator, with a
    /// default as the fallback.
    /// </summary>
    public static GlyphGenerator GetGlyphGenerator()
    {
        if (m_type == BattleType.Boss || m_type == BattleType.CustomBoss)
        {
            var bossData = BossData.Get(m_bossId);
            if (bossData != null)
            {
                return bossData.GlyphGenerator;
            }
        }
        else if (m_type == BattleType.RatingPvP)
        {
            return new GlyphGenerator();
        }
        GlyphGenerator glyphGenerator = null;
        // The empty catch swallows any exception thrown while reading the mission's generator;
        // that case gets the default generator below.
        try
        {
            glyphGenerator = UserData.CurrentMission.glyphGenerator;  
        }
        catch 
        {
        }
        if (glyphGenerator == null)
        {
            glyphGenerator = new GlyphGenerator();
        }
        return glyphGenerator;
    }
    
    /// <summary>
    /// Returns element-wise clones of the cached queue for this enemy and creates and caches the
    /// queue on first request. Callers can consume the returned list without changing the cache, so
    /// a later request for the same enemy starts from the same queue again.
    /// </summary>
    public static List<GlyphSpawnInfo> GetGlyphSpawnQueue(GlyphGenerator glyphGenerator, int enemyId)
    {
        List<GlyphSpawnInfo> spawnQueue = null; 
        List<GlyphSpawnInfo> result = new List<GlyphSpawnInfo>();
        if (!m_glyphSpawnQueueByArmyId.TryGetValue(enemyId, out spawnQueue))
        {
            spawnQueue = glyphGenerator.CreateSpawnQueue();
            m_glyphSpawnQueueByArmyId[enemyId] = spawnQueue;
        }
        m_lastEnemyId = enemyId;
        for (int i = 0; i < spawnQueue.Count; i++)
        {
            result.Add(spawnQueue[i].Clone());
        }
        return result;
    }

    /// <summary>
    /// Applies a finished battle to the player. It credits resources, logs the end, grants dropped
    /// units, takes a life on a loss, and then runs per-type follow-up such as chest keys, boss
    /// state and event dispatch.
    /// </summary>
    private static void ProcessBattleResult(BattleResult result)
    {
        bool isVictory = result.BattleEnd == BattleEndType.Victory;
        
        // Gold includes the bonus for surviving units. Gold, ether and friend points are only
        // applied when nonzero, while jokers, crystals and runes are always incremented, possibly
        // by 0.
        int gold      = result.Reward.Gold + result.AliveUnitsGoldBonus;
        int eter      = result.Reward.Ether;
        int friends   = result.Reward.FriendPoints;
        int pvpPoints = result.Reward.PvPPoints;
        int jokers    = result.Reward.Jokers;
        int crystals  = result.Reward.Crystals;
        int runes     = result.Reward.Runes;
        if(gold != 0)    UserData.Stats.IncrResource(UserResource.GOLD, gold);
        if(eter != 0)    UserData.Stats.IncrResource(UserResource.ETHER, eter);
        if(friends != 0) UserData.Stats.IncrResource(UserResource.FRIENDS_POINTS, friends);
        UserData.Stats.IncrResource(UserResource.JOKER, jokers);
        UserData.Stats.IncrResource(UserResource.CRYSTALS, crystals);
        UserData.Stats.IncrResource(UserResource.ETHER_WIND, runes);
        
        // Draft and custom-boss battles, and anything played in the lobby scene, are not reported
        // to the battle log.
        if(result.BattleType != BattleType.Draft && result.BattleType != BattleType.CustomBoss && GameCore.Session.sceneMode != SceneMode.Lobby)
        {
            Kontagent.BattleLog.OnBattleEnd(isVictory, gold, friends, pvpPoints, result.RoundCount);
        }

        foreach (var drop in result.Reward.Units)
        {
            UnitDrop.addUnit(drop.Id, drop.Level);
        }

        // Any non-victory, including a draw, costs one life in PvP, boss, portal and dungeon
        // battles. Bot-controlled play is exempt.
        if(result.BattleEnd != BattleEndType.Victory && !Testing.BotControl.BotEnabled)
        {
            switch (result.BattleType)
            {
                case BattleType.PvP:
                case BattleType.Boss:
                case BattleType.PortalPvP:
                case BattleType.Dungeon:
                    UserData.Stats.DecrResource(UserResource.LIVES, 1);
                    break;
            }
        }
        
        if(result.BattleType == BattleType.PvP)
        {
            // A PvP win adds one key, as long as a chest exists and still has room.
            if ( isVictory && CurrentChest != null && !CurrentChest.hasAllKeys )
            {
                CurrentChest.addKey();
            }
            
            BattleManager.onPvpBattleFinished(isVictory);
            GameCore.Session.globalEventSystem.dispatch(new BattleResultEventData(BattleType.PvP, result.BattleEnd, result.Defenders[0]));
        }
        else if(result.BattleType == BattleType.Boss)
        {
            // A boss result whose first defender has id -1 skips all boss follow-up, including the
            // boss-state update and the event.
            if(result.Defenders[0].Id != -1)
            {
                BossData bossData = BossData.Get(result.Defenders[0].Id);
                if ( isVictory )
                {
                    // Goes through the CurrentChest setter, which gives boss chests empty
                    // handlers, so the stored PvP streak is left unchanged.
                    CurrentChest = ChestState.createForBoss();
                }
                
                if(GameCore.Session.sceneMode != SceneMode.Lobby)
                {
                    Kontagent.ProgressLog.OnBossBattleFinished(isVictory, bossData);
                }
                
                if (isVictory)
                {
                    MetagameLocation.SetBossState(UserData.BossState.Defeated);
                }
                else
                {
                    MetagameLocation.SetBossState(UserData.BossState.NotDefeated);
                }
                
                GameCore.Session.globalEventSystem.dispatch(new BattleResultEventData(BattleType.Boss, result.BattleEnd, result.Defenders[0]));
            }
        }
        else if (result.BattleType == BattleType.RatingPvP)
        {
            if (isVictory)
            {
                ArenaPvPManager.onVictory((uint)result.Defenders[0].Id);
            }
            
            Debug.Log("[OpenGraph]PvP Arena " + result.BattleEnd);
           
            GameCore.Session.globalEventSystem.dispatch(new BattleResultEventData(BattleType.RatingPvP, result.BattleEnd, result.Defenders[0]));
        }
        else if(result.BattleType == BattleType.PortalPvP)
        {
            Debug.Log("[OpenGraph]PvP Portal " + result.BattleEnd);
          
            GameCore.Session.globalEventSystem.dispatch(new BattleResultEventData(BattleType.PortalPvP, result.BattleEnd, result.Defenders[0]));
        }
        else if(result.BattleType == BattleType.Dungeon)
        {
            if ( isVictory )
            {
                CurrentChest = ChestState.createForDungeon(m_dungeonReward);
            }
        }
    }
    
    /// <summary>
    /// Called by the arena when a fight ends. It stores the outcome and the aggressor as the arena
    /// left it, clears the glyph cache, and either applies the result or moves a boss fight on to
    /// its next wave.
    /// </summary>
    public static void OnBattleFinished(BattleEndType endType, ArenaMain arena)
    {
        if(m_state != StateType.Run)
        {
            Debug.LogWarning("Battle OnStart failed. State: actual = " + m_state + ", expected = " + StateType.Run);
            return;
        }
        
        m_result = endType;
        
        m_agressor = arena.Agressor;
        
        m_lastEnemyId = -1;
        m_glyphSpawnQueueByArmyId.Clear();
        // Built before the wave index changes, so a boss result always describes the full defender
        // list as it was when the fight ended.
        var battleResult = GetBattleResult();
        
        // Defeat and draw end the battle at once, for every type, and skip the local save done in
        // the other branch.
        if(endType == BattleEndType.Defeat || endType == BattleEndType.Draw)
        {
            ProcessBattleResult(battleResult);
            arena.ShowDebriefing(battleResult);
            arena.SetBattleResult(battleResult);
        }
        else
        {
            switch(m_type)
            {
                case BattleType.Boss:
                case BattleType.CustomBoss:
                    // Each boss wave won moves on to the next defender. For example, with 3
                    // defenders, winning wave 1 sets the index to 1, so StartBoard shows defender
                    // 2. Winning the third wave sets it to 3, which ends the battle.
                    m_defenderIdx++;
                    
                    bool isLastBattle = m_defenderIdx >= m_defenders.Count || endType == BattleEndType.Defeat;

                    if(isLastBattle)
                    {
                        ProcessBattleResult(battleResult);
                        arena.ShowDebriefing(battleResult);
                        arena.SetBattleResult(battleResult);
                    }
                    else
                    {
                        // Returns to WaitForStart, which StartBoard requires. The next wave's
                        // aggressor is a clone of m_agressor as the arena left it.
                        m_state = StateType.WaitForStart;
                        StartBoard((agressor, defender) =>
                        {
                            if(m_showBriefingInBossBattle)
                            {
                                arena.ShowBriefing(false);
                            }
                            
                            arena.OnNextBattle();

                            arena.SetAndShowDefender(defender, () =>
                            {
                                foreach(var unit in defender.Units)
                                {
                                    if(unit != null)
                                    {
                                        unit.Behaviour.Appear(BattleSettings.RepickEffect);
                                    }
                                }

                                SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_BRIEFING_REPICK);

                                // With the briefing hidden, the next wave starts as soon as the
                                // new defender has appeared. Otherwise the briefing shown above
                                // waits for the player.
                                if(!m_showBriefingInBossBattle)
                                {
                                    arena.StartNextBattle();
                                }
                            });
                        });
                    }
                break;
                
                default:
                    ProcessBattleResult(battleResult);
                    arena.ShowDebriefing(battleResult);
                    arena.SetBattleResult(battleResult);
                break;
            }

            if ( DataSync.IsInit )
            {
                DataSync.LocalSaveAll();
            }
        }
    }

    /// <summary>
    /// Moves WaitForStart to Run. Before that it does per-type preparation: PvP drops the cached
    /// enemy, and boss fights show the wave banner.
    /// </summary>
    private static bool StartBattle()
    {
        if(m_state != StateType.WaitForStart)
        {
            Debug.LogWarning("Battle OnStart failed. State: actual = " + m_state + ", expected = " + StateType.WaitForStart);
            return false;
        }
        
        if(m_type == BattleType.PvP)
        {
            if(GameCore.Session.sceneMode == SceneMode.Lobby)
            {
                m_firstChest = false;
            }
            else
            {
                m_firstChest = false;
            }

            // Clearing the stored PvP enemy makes the next EnterArenaPvP or RepickDefender pick a
            // new one instead of reusing this enemy.
            LocalData.Instance.ApvpEnemyData = null;
        }
        else if (m_type == BattleType.RatingPvP || m_type == BattleType.PortalPvP)
        {
        }
        else if(m_type == BattleType.Boss || m_type == BattleType.CustomBoss)
        {
            BattleHero enemy = m_defenders[m_defenderIdx];
            bool isBoss = false;
            foreach(var unit in enemy.Units)
            {
                if (unit.Variation == UnitVariation.Boss)
                {
                    isBoss = true;
                    break;
                }
            }
            // The banner shows the boss text if any unit of the current defender has the Boss
            // variation. Otherwise it shows the wave text with a 1-based number, e.g. index 1
            // shows wave 2.
            string muth = isBoss ? TextStorage.GetText("combat_text_boss") : string.Format("{0} {1}", TextStorage.GetText("combat_text_wave"), m_defenderIdx + 1);
            EoUIRoot.get<WowTextEffect>().show(WowTextEffect.Mode.BossBattle, muth, Color.white, 0f, 0f);
        }
        
        if(m_type != BattleType.Draft && m_type != BattleType.CustomBoss && GameCore.Session.sceneMode != SceneMode.Lobby)
        {
            Kontagent.BattleLog.OnBattleBegin();
        }
        
        m_state = StateType.Run;
        
        return true;
    }

    public static void Start(Action onBattleStart)
    {
        if(StartBattle())
        {
           onBattleStart();
        }
    }

    /// <summary>
    /// Starts the battle and hands the logic clones of the aggressor and current defender, so the
    /// fight can change its copies without altering the stored heroes.
    /// </summary>
    public static void StartBoardAngLogic(Action<BattleHero, BattleHero> onBattleStart)
    {
        if(StartBattle())
        {
            onBattleStart.Invoke(m_agressor.Clone(), m_defenders[m_defenderIdx].Clone());
        }
    }

    /// <summary>
    /// Only shows the board. It does not change the state, so StartBattle is still needed
    /// afterwards to reach Run.
    /// </summary>
    public static void StartBoard(Action<BattleHero, BattleHero> onBoardStart)
    {
        if(m_state != StateType.WaitForStart)
        {
            Debug.LogWarning("Battle StartBoard failed. State: actual = " + m_state + ", expected = " + StateType.WaitForStart);
            return;
        }

        onBoardStart(m_agressor.Clone(), m_defenders[m_defenderIdx].Clone());
    }
    
    /// <summary>
    /// Goes from Run back to the first wave: it resets the state and index, then StartBoardAngLogic
    /// runs StartBattle again.
    /// </summary>
    public static void Restart(Action<BattleHero, BattleHero> onBattleStart)
    {
        if(m_state != StateType.Run)
        {
            Debug.LogWarning("Battle OnStart failed. State: actual = " + m_state + ", expected = " + StateType.Run);
            return;
        }
        
        m_state = StateType.WaitForStart;
        m_defenderIdx = 0;
        
        StartBoardAngLogic(onBattleStart);
    }
    
    /// <summary>
    /// Final step of a battle: moves WaitForEnd to Idle and passes the result, or null after a
    /// retreat, to the optional callback.
    /// </summary>
    public static void End(Action<BattleResult> onBattleFinish)
    {
        if(m_state != StateType.WaitForEnd)
        {
            Debug.LogWarning("EndBattle failed. State: actual = " + m_state + ", expected = " + StateType.WaitForEnd);
            return;
        }
        
        m_state = StateType.Idle;
        
        BattleResult result;
        if(m_result != null)
        {
            result = GetBattleResult();
            
            if(onBattleFinish != null)
            {
                onBattleFinish(result);
            }
        }
        else
        {
            if(onBattleFinish != null)
            {
                onBattleFinish(null);
            }
        }
    }
    
    /// <summary>
    /// Starts a new draft run with a new sequence id, a zero battle count, one random effect shared
    /// by both sides, and empty repick lists. It then builds one draft hero per side.
    /// </summary>
    public static bool EnterArenaDraft()
    {
        m_draftSequenceId      = TimeManager.getUnixTime();
        m_draftCount           = 0;
        m_draftAgressorEffect  = RandomStatic.Next(GameParamStorage.btlDraftParam.minEffect, GameParamStorage.btlDraftParam.maxEffect);
        m_draftDefenderEffect  = m_draftAgressorEffect;
        m_draftRepickedDefenders.Clear();
        m_draftRepickedAgressors.Clear();

        BattleHero agressor = BattleHero.CreateDraft(UnitSide.Agressor, DraftAgressorEffect);
        BattleHero defender = BattleHero.CreateDraft(UnitSide.Defender, DraftDefenderEffect);

        return EnterArena(agressor, new List<BattleHero>{ defender }, BattleType.Draft);
    }
    
    /// <summary>
    /// Custom boss fights take their aggressor from the mission mapped to the boss id and never
    /// show the briefing between waves.
    /// </summary>
    public static bool EnterCustomBossArena(BossData boss)
    {
        if(boss == null)
        {
            Debug.LogError("Boss does not exist");
            return false;
        }
        Debug.Log("Start boss battle: " + boss.Id);
        m_bossId = boss.Id;
        m_showBriefingInBossBattle = false;
        
        // The boss id is used directly as a key into the mission map, so the boss must have an
        // entry there.
        GameMission agressorMission = BossData.BossIdToMission[boss.Id];
        BattleHero agressor = BattleHero.CreateBossAggressor(agressorMission);
        CustomBossMission = agressorMission;
        
        List<BattleHero> defenders = BattleHero.Create(boss, UnitSide.Defender);
        
        m_firstChest = false;

        return EnterArena(agressor, defenders, BattleType.CustomBoss);
    }
    
    /// <summary>
    /// Builds the player's army against every wave of the given boss. showBriefing controls whether
    /// the briefing is shown between waves.
    /// </summary>
    public static bool EnterBossArena(int bossId, bool showBriefing)
    {
        var boss = BossData.Get(bossId);
        if(boss == null)
        {
            Debug.LogError("Boss with id " + bossId + " does not exist");
            return false;
        }
        Debug.Log("Start boss battle: " + bossId);
        m_bossId = bossId;
        m_showBriefingInBossBattle = showBriefing;

        BattleHero player = BattleHero.GetPlayer();
        List<BattleHero> defenders = BattleHero.Create(boss, UnitSide.Defender);
        
        m_firstChest = false;

        return EnterArena(player, defenders, BattleType.Boss);
    }
    
    /// <summary>
    /// Same as the overload above, but with a caller-supplied aggressor, and it does not log the
    /// start.
    /// </summary>
    public static bool EnterBossArena(BattleHero agressor, int bossId, bool showBriefing)
    {
        var boss = BossData.Get(bossId);
        if(boss == null)
        {
            Debug.LogError("Boss with id " + bossId + " does not exist");
            return false;
        }
               
        m_bossId = bossId;
        m_showBriefingInBossBattle = showBriefing;
        
        m_firstChest = false;

        List<BattleHero> defenders = BattleHero.Create(boss, UnitSide.Defender);
        return EnterArena(agressor, defenders, BattleType.Boss);
    }
    
    /// <summary>
    /// Runs as a transition task. Assigning a new chest first writes its number and key count into
    /// UserData.Stats through the setter, and EnterArenaPvP then restores the chest from those
    /// values.
    /// </summary>
    public static void EnterArenaPvPWithKey()
    {
        Logic.TransitionTask.addTransitionTask(() => 
                    {
                        CurrentChest = new ChestState();
                        EnterArenaPvP();
                    });
    }
    
    /// <summary>
    /// The chest comes from stored stats. The feature flag being off means no chest, and a negative
    /// stored key count means a new chest.
    /// </summary>
    public static bool EnterArenaPvP()
    {
        BattleHero player = BattleHero.GetPlayer();
        
        if ( !GameCore.isFeatureEnabled( SharedTypes.GameFeature.Strike ) )
        {
            CurrentChest = null;
        }
        else if ( UserData.Stats.ChestKeyNumber >= 0 )
        {
            CurrentChest = new ChestState( UserData.Stats.ChestKeyNumber, UserData.Stats.ChestNumber, false );
        }
        else
        {
            CurrentChest = new ChestState();
        }

        // A stored enemy is reused, so only a missing enemy triggers a new pick. A chest forces
        // the Strong interval; without one, the mission's chance decides.
        if(LocalData.Instance.ApvpEnemyData == null)
        {

            if ( CurrentChest == null )
            {
                UserData.Stats.PvPIntervalType = MathMisc.checkChance( UserData.CurrentMission.pvpStrongIntervalChance ) ? SharedTypes.PvPIntervalType.Strong : SharedTypes.PvPIntervalType.Weak;
            }
            else
            {
                UserData.Stats.PvPIntervalType = SharedTypes.PvPIntervalType.Strong;
            }

            // Until additional units are unlocked, the enemy army is generated locally instead of
            // taken from the local PvP pool.
            if (!UnitData.AreAdditionalUnitsUnlocked())
            {
                LocalData.Instance.ApvpEnemyData = LocalApvpPool.GetGeneratedArmyNormalPvP(true);
            }
            else
            {
                LocalData.Instance.ApvpEnemyData = LocalApvpPool.GetArmyNormalPvP();
            }
        }

        // Without enemy data an invalid defender is used; EnterArena accepts empty defender armies
        // only for PvP. The method returns true even when EnterArena refuses, and then only hides
        // the transition window.
        BattleHero defender = LocalData.Instance.ApvpEnemyData != null ? BattleHero.CreateFromArmyDescription_old(LocalData.Instance.ApvpEnemyData, UnitSide.Defender) : BattleHero.CreateInvalid();
        if(!EnterArena(player, new List<BattleHero>{ defender }, BattleType.PvP))
        {
            EoUIRoot.get<TransitionEffectWindow>().hide(UIWindow.WindowMode.Animated);
        }

        return true;
    }

    /// <summary>
    /// Both sides use default damage multipliers. The opponent-generated log entry fires only when
    /// the arena's pick number differs from the last one recorded, and the pick number is then
    /// saved. Both happen only if the arena was entered and arena info exists.
    /// </summary>
    public static bool EnterArenaRatingPvP(ArmyDescription army)
    {
        BattleHero player = BattleHero.GetPlayer();
        BattleHero defender = BattleHero.CreateFromArmyDescription_old(army, UnitSide.Defender);
        player.DamageMultipliers.Set(DamageMultipliers.Default);
        defender.DamageMultipliers.Set(DamageMultipliers.Default);
        m_firstChest = false;

        bool result = EnterArena(player, new List<BattleHero>{ defender }, BattleType.RatingPvP);

        PvPArenaInfo pvpArenaInfo = (ArenaPvPManager.arenaInfo == null ? null : ArenaPvPManager.arenaInfo.arenaInfo);

        if (result && pvpArenaInfo != null)
        {
            if (UserData.Stats.LastArenaPickNum != pvpArenaInfo.pickNum)
            {
                BattleLog.OnArenaOpponentGenerated();
            }

            UserData.Stats.LastArenaPickNum = pvpArenaInfo.pickNum;
        }

        return result;
    }

    public static bool EnterPortalPvP(ArmyDescription army)
    {
        BattleHero player = BattleHero.GetPlayer();
        BattleHero defender = BattleHero.CreateFromArmyDescription_old(army, UnitSide.Defender);
        m_firstChest = false;
        return EnterArena(player, new List<BattleHero>{ defender }, BattleType.PortalPvP);
    }

    /// <summary>
    /// Keeps the reward list given by the caller, not a copy, for the chest created on a dungeon
    /// victory.
    /// </summary>
    public static bool EnterDungeon(ArmyDescription army, List<ChestData.RewardResource.Instance> reward)
    {
        BattleHero player = BattleHero.GetPlayer();
        BattleHero defender = BattleHero.CreateFromArmyDescription_old( army, UnitSide.Defender );
        m_firstChest = false;
        m_dungeonReward = reward;

        return EnterArena(player, new List<BattleHero>{ defender }, BattleType.Dungeon);
    }

    /// <summary>
    /// Checks run in this order: the state must be Idle, the heroes must be present, every army
    /// must be non-empty (defenders in PvP are exempt), and a game session must exist. Only when
    /// all pass are the fields reset, the world switched to the battle arena and user data saved.
    /// </summary>
    public static bool EnterArena(BattleHero agressor, List<BattleHero> defenders, BattleType battleType, bool reversable = true)
    {
        if(m_state != StateType.Idle)
        {
            Debug.LogWarning("EndBattle failed. State: actual = " + m_state + ", expected = " + StateType.Idle);
            return false;
        }
        
        if(agressor == null || defenders == null || defenders.Count == 0)
        {
            return false;
        }

        if(agressor.Units.Count == 0)
        {
            Debug.LogWarning("Start battle failed. Agressor army is empty");
            return false;
        }

        foreach(var defender in defenders)
        {
            if(defender.Units.Count == 0 && battleType != BattleType.PvP)
            {
                Debug.LogWarning("Start battle failed. Defender army is empty");
                return false;
            }
        }

        if(GameCore.Session == null)
        {
            Debug.LogWarning("Start battle failed. GameSession == null");
            return false;
        }
        
        m_agressor = agressor;
        m_defenders = defenders;
        m_defenderIdx = 0;
        m_result = null;
        m_type = battleType;
        m_state = StateType.WaitForStart;
        m_reversable = reversable;
        m_duration = 0;
        
        EtherWorldCore.setWorldState(EtherWorldCore.EtherWorldState.BattleArena);

        EtherWorldEconomicsManager.FreeHeroAbility = false;

        UserData.SaveAll();
        
        return true;
    }
    
    /// <summary>
    /// If an arena already exists it is only warned about; the field is then pointed at a new
    /// GameObject named ArenaMain.
    /// </summary>
    public static void CreateArenaMain(string arenaName)
    {
        if(arenaMain != null)
        {
            Debug.LogWarning("Arena main already exist");
        }
        
        arenaMain = new GameObject("ArenaMain").AddComponent<ArenaMain>();
        arenaMain.ArenaName = arenaName;
    }
    
    /// <summary>
    /// Replaces the defender. In PvP the new enemy arrives through a PvpEnemyRepickedEventData
    /// handled by OnEnemyRepicked. In Draft a new draft hero replaces it at once. Any other type
    /// returns false.
    /// </summary>
    public static bool RepickDefender(bool isFree, Action<BattleHero> onReplaceDefender)
    {
        if(Type == BattleType.PvP)
        {
            onEnemyRepicked = onReplaceDefender;

            bool isSuccessfulRepick = false;

            if (CurrentChest == null)
            {
                // Same interval choice as EnterArenaPvP: Strong whenever a chest exists, otherwise
                // a roll against the mission's strong-interval chance.
                UserData.Stats.PvPIntervalType = MathMisc.checkChance(UserData.CurrentMission.pvpStrongIntervalChance) ? SharedTypes.PvPIntervalType.Strong : SharedTypes.PvPIntervalType.Weak;
            }
            else
            {
                UserData.Stats.PvPIntervalType = SharedTypes.PvPIntervalType.Strong;
            }

            if (!UnitData.AreAdditionalUnitsUnlocked())
            {
                isSuccessfulRepick             = true;
                LocalData.Instance.ApvpEnemyData = LocalApvpPool.GetGeneratedArmyNormalPvP(true);

                // A null army from the local generator is reported as HostUnreachable, which makes
                // OnEnemyRepicked offer a retry dialog.
                var result = LocalData.Instance.ApvpEnemyData == null ? SharedConsts.ServerResponseCodes.HostUnreachable : SharedConsts.ServerResponseCodes.OK;
                GameCore.Session.globalEventSystem.dispatch(new Ether.Events.PvpEnemyRepickedEventData(LocalData.Instance.ApvpEnemyData, result));
            }
            else if(!GameCore.Session.IsValid)
            {
                isSuccessfulRepick = true;
                
                if(!RemoteWebService.IsOnline)
                {
                    LocalData.Instance.ApvpEnemyData = LocalApvpPool.GetArmyNormalPvP();

                    var result = LocalData.Instance.ApvpEnemyData == null ? SharedConsts.ServerResponseCodes.HostUnreachable : SharedConsts.ServerResponseCodes.OK;
                    GameCore.Session.globalEventSystem.dispatch(new Ether.Events.PvpEnemyRepickedEventData(LocalData.Instance.ApvpEnemyData, result));
                }
                else
                {
                    BattleManager.repickPvPEnemy();
                }
            }
            else if(LocalData.Instance.ApvpEnemyData == null)
            {
                isSuccessfulRepick = true;
                
                BattleManager.repickPvPEnemy();
            }
            else if(isFree)
            {
                BattleManager.repickPvPEnemy();
                isSuccessfulRepick = true;
            }
            else
            {
                isSuccessfulRepick = EtherWorldEconomicsManager.buyItem(EtherWorldEconomicsManager.ItemType.PVP_REPICK);
            }
            
            // The listener is only added when the repick went ahead, so a failed purchase leaves
            // no handler waiting.
            if(isSuccessfulRepick)
            {
                // The global event system queues the local branches' event, so it arrives after this
                // listener is added; the listener is removed again on the first event it receives.
                GameCore.Session.globalEventSystem.addListener<PvpEnemyRepickedEventData>(OnEnemyRepicked);
            }
            
            return isSuccessfulRepick;
        }
        else if(Type == BattleType.Draft)
        {
            // The replaced draft defender is kept in the repick list, and the new one uses the
            // current defender effect.
            m_draftRepickedDefenders.Add(m_defenders[0]);
            m_defenders[0] = BattleHero.CreateDraft(UnitSide.Defender, DraftDefenderEffect);
            onReplaceDefender(m_defenders[0]);
            return true;
        }
        
        return false;
    }
    
    public static bool RepickAgressor(Action<BattleHero> onReplaceAgressor)
    {
        if(Type == BattleType.Draft)
        {
            m_draftRepickedAgressors.Add(m_agressor);
            m_agressor = BattleHero.CreateDraft(UnitSide.Agressor, DraftAgressorEffect);
            onReplaceAgressor(m_agressor);
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Cancels from the briefing: this needs WaitForStart, a battle entered as reversable and a
    /// session. It checks the field, not Reversable, so the wave index is not considered here.
    /// </summary>
    public static bool RetreatFromBriefing()
    {
        if(m_state != StateType.WaitForStart)
        {
            Debug.LogWarning("RetreatFromBriefing failed. State: actual = " + m_state + ", expected = " + StateType.WaitForStart);
            return false;
        }
        
        if(!m_reversable)
        {
            Debug.LogWarning("Battle is not reversable, can't retreat from the briefing");
            return false;
        }
        
        if(GameCore.Session == null)
        {
            Debug.LogWarning("ExitToMetagame failed. GameSession == null");
            return false;
        }
        
        m_state = StateType.WaitForEnd;
        // A null result makes End report no outcome and GetBattleResult return null.
        m_result = null;
        FirstChest100 = false;

        LoadMetagame();
        
        return true;
    }

    /// <summary>
    /// Sets up the next PvP fight after a win. It moves Run to WaitForStart, settles a full chest
    /// unless skipChest is set, shows the aggressor and briefing, and then asks for a free defender
    /// repick.
    /// </summary>
    public static bool StartNextPvPBattle(ArenaMain arena, bool skipChest)
    {
        if(m_state != StateType.Run)
        {
            Debug.LogWarning("FinishBattle failed. State: actual = " + m_state + ", expected = " + StateType.Run);
            return false;
        }
        
        if(m_type != BattleType.PvP)
        {
            Debug.LogError("Battle type is not PvP");
            return false;
        }
        
        m_state = StateType.WaitForStart;
        if ( !skipChest )
        {
            if ( m_currentChest == null && m_firstChest )
            {
                CurrentChest = new ChestState();
                m_currentChest.TryOverride();
            }
            
            // A full chest pays out here. After the last chest the streak is cleared; otherwise it
            // advances to the next chest.
            if ( m_currentChest != null && m_currentChest.hasAllKeys )
            {
                m_currentChest.collectRewards();
                
                if ( m_currentChest.isLastChest )
                {
                    CurrentChest = null;
                }
                else
                {
                    m_currentChest.nextChest();
                }
            }
        }

        arena.SetAndShowAgressor(m_agressor.Clone(), () =>
        {
            arena.ShowBriefing(true);

            // The inner callback runs when OnEnemyRepicked delivers the new enemy. The defender is
            // cloned before display, so the arena works on its own copy.
            RepickDefender(true, defender =>
            {
                arena.SetAndShowDefender(defender.Clone(), () =>
                {
                    foreach(var unit in arena.Defender.Units)
                    {
                        if(unit != null)
                        {
                            unit.Behaviour.Appear(BattleSettings.RepickEffect);
                        }
                    }
                    
                    EoUIRoot.fireEvent(EoUIRoot.EVT_BRIEFING_BOARD_CHANGE);
                });
            });
        });
        
        return true;
    }
    
    /// <summary>
    /// Sets up the next draft fight. Each call counts one draft battle, and a victory raises the
    /// defender effect. For example, effect 3 with an increment of 1 gives the next defender effect
    /// 4, while the aggressor keeps its effect.
    /// </summary>
    public static bool StartNextDraftBattle(ArenaMain arena, BattleResult battleResult)
    {
        if(m_state != StateType.Run)
        {
            Debug.LogWarning("FinishBattle failed. State: actual = " + m_state + ", expected = " + StateType.Run);
            return false;
        }
        
        if(m_type != BattleType.Draft)
        {
            Debug.LogError("Battle type is not Draft");
            return false;
        }
        
        m_state = StateType.WaitForStart;
        m_draftCount++;
        
        if(battleResult.BattleEnd == BattleEndType.Victory)
        {
            m_draftDefenderEffect += GameParamStorage.btlDraftParam.effectIncrBy;
        }
        
        m_draftRepickedDefenders.Clear();
        m_draftRepickedAgressors.Clear();
        BattleHero defender  = BattleHero.CreateDraft(UnitSide.Defender, DraftDefenderEffect);
        
        arena.SetAndShowAgressor(m_agressor.Clone(), () =>
        {
            arena.SetAndShowDefender(defender, () =>
            {
                arena.ShowBriefing(true);
            });
        });
        
        return true;
    }
    
    /// <summary>
    /// Leaves the battle for the metagame with the final outcome, duration and round count, which
    /// End later turns into a BattleResult.
    /// </summary>
    public static bool ExitToMetagame(BattleEndType battleResult, float duration, int roundCount)
    {
        if(GameCore.Session == null)
        {
            Debug.LogWarning("ExitToMetagame failed. GameSession == null");
            return false;
        }
        
        // A full chest is collected before PvP clears CurrentChest below, so the payout comes
        // before the chest reference is dropped.
        if ( m_currentChest != null && m_currentChest.hasAllKeys )
        {
            m_currentChest.collectRewards();
        }
        
        m_result = battleResult;
        m_state = StateType.WaitForEnd;
        m_duration = duration;
        m_roundCount = roundCount;
        if ( m_type == BattleType.PvP )
        {
            CurrentChest = null;
        }

        LoadMetagame();

        if ( DataSync.IsInit )
        {
            DataSync.LocalSaveAll();
        }

        return true;
    }
    
    /// <summary>
    /// A draw earns the victory reward. Any end type other than victory, draw or defeat earns an
    /// empty reward.
    /// </summary>
    public static BattleReward GetRewardForBattleEndType(BattleEndType battleEndType)
    {
        var result = battleEndType;
        if ( result == BattleEndType.Victory || result == BattleEndType.Draw )
        {
            return VictoryReward;
        }
        else if ( result == BattleEndType.Defeat )
        {
            return DefeatReward;
        }
        return new BattleReward();
    }
    
    /// <summary>
    /// Removes itself first, so each successful RepickDefender call handles exactly one event.
    /// </summary>
    private static void OnEnemyRepicked(PvpEnemyRepickedEventData eventData)
    {
        GameCore.Session.globalEventSystem.removeListener<PvpEnemyRepickedEventData>(OnEnemyRepicked);
        
        if(eventData.connectionStatus == SharedConsts.ServerResponseCodes.HostUnreachable)
        {
            var message         = TextStorage.GetText("host_unreachable_error_key");
            var yesButtonText   = TextStorage.GetText("try_again_button_key");
            var noButtonText    = TextStorage.GetText("cancel_button_key");

            // Retry calls RepickDefender again with the saved callback, not free, so it takes
            // whichever branch the current data selects. Cancel queues the arena's retreat from
            // the briefing.
            LogicTasksWrap.queueDialogMessageTask(message, yesButtonText, noButtonText,
                                                    () =>
            {
                RepickDefender(false, onEnemyRepicked);
            },
                                                    () =>
            {
                TransitionTask.addTransitionTask(arenaMain.RetreatFromBriefing);
            });

            return;
        }
        
        if(eventData.armyDescription == null)
        {
            Debug.LogError("Enemy repicked is null!");
            return;
        }

        BattleHero defender = BattleHero.CreateFromArmyDescription_old(eventData.armyDescription, UnitSide.Defender);
        
        // The new enemy becomes the only defender and the index goes back to 0.
        m_defenders.Clear();
        m_defenders.Add(defender);
        m_defenderIdx = 0;

        if(onEnemyRepicked != null)
        {
            onEnemyRepicked(defender);
        }
    }
    
    /// <summary>
    /// Shows the glyph queue for the defender now on the board. A new defender, or a missing cache
    /// entry, gets a fresh queue from the round system, and the entry for the previous enemy is
    /// dropped.
    /// </summary>
    public static void OnDefenderChanged(BattleHero defender)
    {
        if(arenaMain == null || defender == null)
        {
            return;
        }
        
        var panel = EoUIRoot.get<ResourcesPanel>();
        if (panel.isActive())
        {
            panel.setGlyphQueueActive(true);
        }
        if (m_lastEnemyId != defender.Id || !m_glyphSpawnQueueByArmyId.ContainsKey(m_lastEnemyId))
        {
            m_glyphSpawnQueueByArmyId.Remove(m_lastEnemyId);
            m_glyphSpawnQueueByArmyId[defender.Id] = arenaMain.RoundSystem.ChangeGlyphSpawnQueue();
            m_lastEnemyId = defender.Id;
            panel.setGlyphQueueContent(m_glyphSpawnQueueByArmyId[defender.Id].AsReadOnly(), arenaMain.RoundSystem.RoundNumber);
        }
        else
        {
            panel.setGlyphQueueContent(m_glyphSpawnQueueByArmyId[m_lastEnemyId].AsReadOnly(), arenaMain.RoundSystem.RoundNumber);
        }
    }

    private static BattleResult GetBattleResult()
    {
        if(m_result != null)
        {
            // In the lobby scene the result carries an empty reward. The defender list is copied,
            // so later repicks that clear m_defenders do not change the result.
            var reward = GameCore.Session.sceneMode == SceneMode.Lobby ? new BattleReward() : GetRewardForBattleEndType(m_result.Value);
            return new BattleResult(m_type, m_agressor, new List<BattleHero>(m_defenders), reward,
                                    m_result.Value, m_duration, m_roundCount);
        }
        
        return null;
    }
    
    /// <summary>
    /// Destroys the arena immediately, releases loaded prefab references and ability callbacks,
    /// then picks the next world state.
    /// </summary>
    private static void LoadMetagame()
    {
        GameObject.DestroyImmediate(arenaMain.gameObject);
        arenaMain = null;
        
        EtherWorldCore.CharsPool.ClearLoadedPrefabsReferences();

        AnimPlayer.ClearAbilityCallbacks();

        if(GameCore.Session.sceneMode == SceneMode.Lobby)
        {
            Logic.LoadSceneTask.ManageBattleSceneObjects(Logic.LoadSceneTask.BATTLE_SCENE_ACTION.BSC_DEACTIVATE);
            Lobby.addLoadLobbyTask(false);
        }
        else
        {
            // Outside the lobby, an active, beaten or unbeaten boss returns the state to Idle
            // here. Any other boss state leaves it unchanged, so End can still move it from
            // WaitForEnd to Idle.
            switch(UserData.CurrentMissionData.BossState)
            {
                case UserData.BossState.Active:
                case UserData.BossState.NotDefeated:
                    m_state = Battle.StateType.Idle;
                    EtherWorldCore.setWorldState(EtherWorldCore.EtherWorldState.Boss);
                    break;
                case UserData.BossState.Defeated:
                    m_state = Battle.StateType.Idle;
                    EtherWorldCore.setWorldState(EtherWorldCore.EtherWorldState.MGDebriefing);
                    break;
                default:
                    EtherWorldCore.setWorldState(EtherWorldCore.EtherWorldState.Building);
                    break;
            }
        }
    }
}
