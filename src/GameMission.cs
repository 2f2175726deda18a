/*
 * Holds one mission's configuration and works out how missions link into a playable sequence.
 * Unity serializes the fields, protobuf-net serializes the ones tagged ProtoMember, and
 * TableParameter tags expose many of them to the TableSerializer library. Display texts come from
 * Veltelix.Common.TextStorage, keyed by the mission's or episode's id. Missions refer to each
 * other only by stored ids, and every link is resolved through StorageBase<GameMission> when a
 * property is read. The instance properties follow these links within an episode and across the
 * ordered GameParamStorage.gameEpisodes list, and the static members use that walk to number the
 * main missions and to find a mission by position.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ProtoBuf;
using TableSerializer;
using System;
using Veltelix.BattleLogic;
using JsonFx.Json;
using System.Linq;

/// <summary>
/// ProtoMember numbers identify fields in stored protobuf data, so changing or reusing a number
/// stops data saved earlier from being read back. Fields tagged only SerializeField live in Unity's
/// serialized form and are not part of the protobuf contract.
/// </summary>
[System.Serializable]
[ProtoContract]
public class GameMission : IStorageData
{
    /// <summary>
    /// These group values are passed as the group argument of the TableParameter tags below, so
    /// each exported value falls into one of the named groups.
    /// </summary>
    public const int DEFAULT_GROUP = 0;
    public const int INDEX_GROUP = 1;
    public const int BTEST_GROUP = 2;
    public const int NAME_GROUP = 3;
    public const int SIDEM_GROUP = 4;

    #region Data
    
    /// <summary>
    /// The mission's storage key: Get, Exist and the TextStorage lookups all use it, so it must
    /// match the mission's entry in both stores.
    /// </summary>
    [SerializeField][ProtoMember(1)]
    private int _internalId = 0;
    
    public int Id
    {
        get { return _internalId; }
    }
    
    [SerializeField][ProtoMember(2)]
    private bool _nonReplayable = false;
    
    /// <summary>
    /// Name is read from TextStorage each time by Id, so the text storage must hold an entry for
    /// this mission's id.
    /// </summary>
    [TableParameter( "Name", -1, NAME_GROUP, TableSerializer.Option.None)]
    public string Name
    {
        get { return Veltelix.Common.TextStorage.GameMissions[Id].Name; }
    }
    
    /// <summary>
    /// The episode name is read from TextStorage by _episodeId, so it depends on the episode link
    /// being set away from its default of -1.
    /// </summary>
    [TableParameter( "Episode name", -2, NAME_GROUP, TableSerializer.Option.None)]
    public string EpisodeName { get { return Veltelix.Common.TextStorage.GameEpisodes[_episodeId].Name; } }
    
    [TableParameter( "Dev name", 0, NAME_GROUP, TableSerializer.Option.None)]
    public string DevName { get { return _devName; } }
    
    public string Desc
    {
        get { return Veltelix.Common.TextStorage.GameMissions[Id].Desc; }
    }
    
    /// <summary>
    /// The three story fields have no ProtoMember tag, so they travel only through Unity
    /// serialization and are absent from protobuf data.
    /// </summary>
    [SerializeField]
    private bool _storyDialogAuto;

    [SerializeField]
    private List<string> _storyDialogImages = new List<string>();

    [SerializeField]
    private List<DialogDataEntry> _storyData = new List<DialogDataEntry>();
    
    [SerializeField][ProtoMember(4)]
    private SharedTypes.SettingType _setting;

    [SerializeField][ProtoMember(5)]
    private List<int> _layouts = new List<int>();

    [TableParameter( "Size", 2, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField, ProtoMember(6)]
    private int _maxSize;

    [TableParameter( "Block Cost", 3, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField, ProtoMember(7)]
    private int _blockCost;

    [TableParameter( "Block Repick Cost", 4, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField, ProtoMember(8)]
    private int _blockRepickCost;

    [TableParameter( "Ether For Leftover Blocks", 5, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField, ProtoMember(9)]
    private int _leftOverBlockEtherReward;

    /// <summary>
    /// Starts at 1.0, so a mission that never sets it leaves leftover-block values scaled by one.
    /// </summary>
    [TableParameter( "Leftover blocks coeff.", 6, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField, ProtoMember(10)]
    private float _leftOverBlocksCoeff = 1.0f;

    [TableParameter( "Unit Min Level", 7, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField, ProtoMember(11)]
    private int _unitMinLevel;

    [TableParameter( "Unit Max Level", 8, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField, ProtoMember(12)]
    private int _unitMaxLevel;

    [SerializeField]
    [ProtoMember(13)]
    private SharedTypes.UnitDropConfiguration _globalUnitsOverridePool = new SharedTypes.UnitDropConfiguration();

    [ProtoMember(14)]
    [SerializeField]
    private SharedTypes.UnitDropConfiguration _rareUnitsPool = new SharedTypes.UnitDropConfiguration();

    [TableParameter( "Zone Ether", 9, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField, ProtoMember(15)]
    private int _zoneEtherReward;

    [SerializeField]
    [ProtoMember(16)]
    private int _shifterBossMinBlocks;

    [SerializeField]
    [ProtoMember(17)]
    private EffectRange _pvpWeakInterval = new EffectRange(0, 0);

    [SerializeField]
    [ProtoMember(18)]
    private EffectRange _pvpStrongInterval = new EffectRange(0, 0);

    [SerializeField]
    [ProtoMember(19)]
    private SharedTypes.ComplexPrice _enemyChangePrice = new SharedTypes.ComplexPrice();

    [TableParameter( "PvP Gold", 12, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(20)]
    private int _pvpGoldReward;

    [TableParameter( "PvP Defeat Gold", 13, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(21)]
    private int _pvpDefeatGoldReward;
    
    [SerializeField]
    [ProtoMember(26)]
    private List<Ether.Block> _initialStack = new List<Ether.Block>();
    
    /// <summary>
    /// AsReadOnly wraps the list rather than copying it, so callers cannot change the stack through
    /// the wrapper but will see later changes to _initialStack.
    /// </summary>
    public ReadOnlyCollection<Ether.Block> initialStack
    {
        get { return _initialStack.AsReadOnly(); }
    }
    
    /// <summary>
    /// -1 means no boss. _unlocksUnit checks BossData.Exist on this id before reading boss data.
    /// </summary>
    [SerializeField]
    [ProtoMember(27)]
    private int _bossId = -1;
    
    /// <summary>
    /// Returns the text at index from the mission's story texts, or an empty string when index is
    /// at or past the end. For example, with 2 texts, index 2 gives an empty string.
    /// </summary>
    public string getStoryDialog(int index)
    {
        string storyDialog = string.Empty;
        if(index < Veltelix.Common.TextStorage.GameMissions[Id].StoryTexts.Count)
            storyDialog = Veltelix.Common.TextStorage.GameMissions[Id].StoryTexts[index];
        
        return storyDialog;
    }
    
    /// <summary>
    /// Uses _internalId, which is the same value as Id, so this reads the same TextStorage entry as
    /// Name and getStoryDialog.
    /// </summary>
    public ReadOnlyCollection<string> storyTexts {
        get { return Veltelix.Common.TextStorage.GameMissions[_internalId].StoryTexts; }
    }
    
    public ReadOnlyCollection<string> storyNames {
        get { return Veltelix.Common.TextStorage.GameMissions[_internalId].StoryNames; }
    }
    
    public ReadOnlyCollection<string> hints {
        get { return Veltelix.Common.TextStorage.GameMissions[_internalId].Hints; }
    }
    
    [TableParameter( "Boss Reward Unit Level", 18, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(28)]
    private int _bossRewardUnitLevel = 1;
    
    [TableParameter( "Boss Effect", 17, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(25)]
    private int _bossReferenceEffect;
    
    public int bossId {
        get { return _bossId; }
    }
    
    #region BossData
    public int bossRewardUnitLevel {
        get { return _bossRewardUnitLevel; }
    }
    
    /// <summary>
    /// First-play and replay chances are stored separately; by default a first clear uses 100 and a
    /// replay uses 10.
    /// </summary>
    [TableParameter( "Boss Reward Unit Chance", 31, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(49)]
    private int _bossRewardUnitChance = 100;

    public int bossRewardUnitChance {
        get { return _bossRewardUnitChance; }
    }

    [TableParameter("Boss Reward Unit Chance On Replay", 60, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(97)]
    private int _bossRewardUnitChanceOnReplay = 10;

    public int bossRewardUnitChanceOnReplay {
        get { return _bossRewardUnitChanceOnReplay; }
    }

    [TableParameter( "Boss Reward Ether", 64, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(103)]
    private int _bossRewardEther;

    public int bossRewardEther {
        get { return _bossRewardEther; }
    }

    [SerializeField]
    [ProtoMember(104)]
    [TableParameter( "Boss Reward Ether Replay", 65, DEFAULT_GROUP, TableSerializer.Option.None)]
    private int _bossRewardEtherReplay;

    public int bossRewardEtherReplay {
        get { return _bossRewardEtherReplay; }
    }

    [SerializeField]
    [ProtoMember(105)]
    [TableParameter( "Boss Reward Crystal", 66, DEFAULT_GROUP, TableSerializer.Option.None)]
    private int _bossRewardCrystal;

    public int bossRewardCrystal {
        get { return _bossRewardCrystal; }
    }

    [SerializeField]
    [ProtoMember(106)]
    [TableParameter( "Boss Reward Crystal Chance", 67, DEFAULT_GROUP, TableSerializer.Option.None)]
    private int _bossRewardCrystalChance;

    public int bossRewardCrystalChance {
        get { return _bossRewardCrystalChance; }
    }

    [SerializeField]
    [ProtoMember(107)]
    [TableParameter( "Boss Reward Crystal Chance Replay", 68, DEFAULT_GROUP, TableSerializer.Option.None)]
    private int _bossRewardCrystalChanceReplay;

    public int bossRewardCrystalChanceReplay {
        get { return _bossRewardCrystalChanceReplay; }
    }

    [SerializeField]
    [ProtoMember(108)]
    [TableParameter( "Boss Reward EtherWind", 69, DEFAULT_GROUP, TableSerializer.Option.None)]
    private int _bossRewardEtherWind;

    public int bossRewardEtherWind {
        get { return _bossRewardEtherWind; }
    }

    [SerializeField]
    [ProtoMember(109)]
    [TableParameter( "Boss Reward EtherWind Chance", 70, DEFAULT_GROUP, TableSerializer.Option.None)]
    private int _bossRewardEtherWindChance;

    public int bossRewardEtherWindChance {
        get { return _bossRewardEtherWindChance; }
    }

    [SerializeField]
    [ProtoMember(110)]
    [TableParameter( "Boss Reward EtherWind Chance Replay", 71, DEFAULT_GROUP, TableSerializer.Option.None)]
    private int _bossRewardEtherWindChanceReplay;

    public int bossRewardEtherWindChanceReplay {
        get { return _bossRewardEtherWindChanceReplay; }
    }

    [SerializeField]
    [ProtoMember(29)]
    [TableParameter( "Boss Rematch", 19, DEFAULT_GROUP, TableSerializer.Option.None)]
    private int _bossRematchCost;

    public int bossRematchCost {
        get { return 1; }
    }
    #endregion

    [SerializeField]
    [ProtoMember(30)]
    [TableParameter( "Ether For Passive Ab.", 20, DEFAULT_GROUP, TableSerializer.Option.None)]
    private int _etherForPassiveAbility;

    /// <summary>
    /// Ids of quests linked to this mission, exposed read-only through questLine.
    /// </summary>
    [SerializeField]
    [ProtoMember(31)]
    private List<int> _questLine = new List<int>();
    
    public ReadOnlyCollection<int> questLine {
        get { return _questLine.AsReadOnly(); }
    }

    [SerializeField]
    [ProtoMember(32)]
    private List<int> _logicIds = new List<int>();
    
    public ReadOnlyCollection<int> logicIds {
        get { return _logicIds.AsReadOnly(); }
    }

    [SerializeField]
    [ProtoMember(33)]
    private Veltelix.BattleLogic.GlyphGenerator _glyphGenerator = new Veltelix.BattleLogic.GlyphGenerator();

    [SerializeField]
    [ProtoMember(34)]
    [TableParameter( "Quest Ether", 21, DEFAULT_GROUP, TableSerializer.Option.None)]
    private int _questEtherReward = 0;
    
    /// <summary>
    /// Ids of the missions that follow inside the same episode. Order matters: entry 0 is the main
    /// branch that isMainMission, nextMainMission, previousMission and getMission all follow.
    /// </summary>
    [SerializeField]
    [ProtoMember(35)]
    public List<int> _nextMissions = new List<int>();

    #region State

    /// <summary>
    /// Key of the owning episode. It stays -1 until set, and episode, episodeIndex and EpisodeName
    /// all resolve it.
    /// </summary>
    [ProtoMember(36)]
    [SerializeField]
    public int _episodeId = -1;
    /// <summary>
    /// Resolved from GameEpisode.Get on every read, so nothing is cached on the mission.
    /// </summary>
    public GameEpisode episode
    {
        get { return GameEpisode.Get(_episodeId); }
    }
    
    /// <summary>
    /// Walks back through previousMissionInEpisode. At each step it requires that the predecessor's
    /// first next-mission is the mission just left. For chain A→[B,C], a mission C whose previous
    /// is A fails because A's first next is B, so C is a side mission. Reaching the start of the
    /// episode without a mismatch gives true.
    /// </summary>
    public bool isMainMission
    {
        get
        {
            GameMission previous = this;
            while (previous.previousMissionInEpisode != null)
            {
                if (previous.previousMissionInEpisode.nextMissionsInEpisode[0].Id != previous.Id)
                    return false;

                previous = previous.previousMissionInEpisode;
            }

            return true;
        }
    }
    
    /// <summary>
    /// Gives -1 for any episode whose type is not Normal; otherwise gives the position of the
    /// episode in GameParamStorage.gameEpisodes, which is the order the cross-episode navigation
    /// uses.
    /// </summary>
    public int episodeIndex {
        get {
            if(episode.type != GameEpisode.Type.Normal)
                return -1;

            return GameParamStorage.gameEpisodes.IndexOf(episode);
        }
    }

    /// <summary>
    /// Counts how many previousMissionInEpisode steps lead back to the start of the episode. The
    /// first mission is 0 and the third is 2, so the value is a position inside the episode, not
    /// across the game. Side missions give -1.
    /// </summary>
    public int mainMissionIndex {
        get {
            if(!isMainMission)
                return -1;

            int index = 0;
            GameMission current = this;
            while((current = current.previousMissionInEpisode) != null)
                index++;

            return index;
        }
    }
    
    /// <summary>
    /// A main mission continues along its first next-mission in the episode. At the end of a Normal
    /// episode it moves to the first mission of the following episode. Side missions, the last
    /// Normal episode and non-Normal episodes give null.
    /// </summary>
    public GameMission nextMainMission
    {
        get
        {
            if(!isMainMission)
                return null;

            if (nextMissionsInEpisode.Count > 0)
                return nextMissionsInEpisode[0];

            if (episode.type == GameEpisode.Type.Normal)
            {
                ReadOnlyCollection<GameEpisode> gameEpisodes = GameParamStorage.gameEpisodes;
                
                // The body returns on the first pass, so this yields the next episode's first
                // mission only when episodeIndex + 1 is still inside the list.
                for (int i = episodeIndex + 1; i < gameEpisodes.Count; i++)
                    return gameEpisodes[i].firstMission;
            }

            return null;
        }
    }

    /// <summary>
    /// Like nextMainMission, but it returns every in-episode successor and does not require this to
    /// be a main mission. When the episode is exhausted, it falls back to a one-element list
    /// holding the following Normal episode's first mission, or to the shared empty list.
    /// </summary>
    public ReadOnlyCollection<GameMission> nextMissions
    {
        get
        {
            ReadOnlyCollection<GameMission> list = nextMissionsInEpisode;
            if (list.Count > 0)
                return list;

            if (episode.type == GameEpisode.Type.Normal)
            {
                ReadOnlyCollection<GameEpisode> gameEpisodes = GameParamStorage.gameEpisodes;
                
                for (int i = episodeIndex + 1; i < gameEpisodes.Count; i++)
                {
                    List<GameMission> singleResult = new List<GameMission>();
                    singleResult.Add(gameEpisodes[i].firstMission);
                    return new ReadOnlyCollection<GameMission>(singleResult);
                }
            }

            return EMPTY_LIST;
        }
    }
    
    /// <summary>
    /// One shared empty read-only list is returned wherever there are no next missions, which
    /// avoids allocating one each time.
    /// </summary>
    private static readonly ReadOnlyCollection<GameMission> EMPTY_LIST = new ReadOnlyCollection<GameMission>(new List<GameMission>());
    
    /// <summary>
    /// Prefers the in-episode predecessor. For the first mission of a Normal episode, it takes the
    /// previous episode in gameEpisodes and follows entry 0 of nextMissionsInEpisode to that
    /// episode's last main mission. In the first episode, or in a non-Normal episode, the result is
    /// null.
    /// </summary>
    public GameMission previousMission
    {
        get
        {
            GameMission previous = previousMissionInEpisode;
            if (previous != null) 
                return previous;

            if (episode.type == GameEpisode.Type.Normal)
            {
                ReadOnlyCollection<GameEpisode> gameEpisodes = GameParamStorage.gameEpisodes;
                
                GameEpisode prevEpisode = null;
                // Runs at most once: it picks the episode at episodeIndex - 1 when that index is 0
                // or more, and leaves prevEpisode null otherwise.
                for (int i = episodeIndex - 1; i >= 0; i--)
                {
                    prevEpisode = gameEpisodes[i];
                    break;
                }
                
                if (prevEpisode == null) 
                    return null;

                previous = prevEpisode.firstMission;
                // Follows the first next-mission until none is left, landing on the last main
                // mission of the previous episode.
                while (previous.nextMissionsInEpisode.Count > 0)
                    previous = previous.nextMissionsInEpisode[0];
            }

            return previous;
        }
    }
    
    public GameMission previousMissionInEpisode
    {
        get { return Get(_previousMission); }
    }
    
    /// <summary>
    /// Builds a new list on every read by resolving each id in _nextMissions through Get, in stored
    /// order.
    /// </summary>
    public ReadOnlyCollection<GameMission> nextMissionsInEpisode
    {
        get
        {
            List<GameMission> missions = new List<GameMission>();
            _nextMissions.ForEach(delegate(int id) { missions.Add(Get(id)); });
            return missions.AsReadOnly();
        }
    }

    /// <summary>
    /// Id of the mission before this one in the same episode; -1 by default.
    /// </summary>
    [SerializeField]
    [ProtoMember(37)]
    public int _previousMission = -1;

    #endregion

    #region Heroes state

    /// <summary>
    /// The value read always comes from the boss data for _bossId, or is -1 when that boss does not
    /// exist. UnlocksUnit exposes it.
    /// </summary>
    [SerializeField]
    [ProtoMember(38)]
    private int _unlocksUnit
    {
        get { return BossData.Exist(_bossId) ? BossData.Get(_bossId).UnlockedUnit : -1; }
        set { _unlocksUnitVal = value; }
    }

    private int _unlocksUnitVal;

    [SerializeField]
    [ProtoMember(39)]
    private SharedTypes.ComplexPrice _heroAbilityPrice = new SharedTypes.ComplexPrice();

    public SharedTypes.ComplexPrice heroAbilityPrice { get { return _heroAbilityPrice; } }

    #endregion

    [SerializeField]
    [ProtoMember(40)]
    private bool _portalsEnabled = true;

    [SerializeField]
    [ProtoMember(41)]
    private EffectRange _agressorPortalWeakInterval = new EffectRange(0, 0);

    [SerializeField]
    [ProtoMember(42)]
    private EffectRange _agressorPortalStrongInterval = new EffectRange(0, 0);

    /// <summary>
    /// Lives a player gets in this mission; 5 unless configured otherwise.
    /// </summary>
    [SerializeField]
    [TableParameter( "Lives", 27, DEFAULT_GROUP, TableSerializer.Option.None)]
    [ProtoMember (43)]
    private int _numberOfLives = 5;
    
    /// <summary>
    /// og_id and og_id_live are the two ids OGId chooses between, depending on
    /// Social.FBOpenGraph.LiveApp.
    /// </summary>
    [SerializeField]
    [ProtoMember (44)]
    private string og_id = string.Empty;
    
    [SerializeField]
    [ProtoMember (45)]
    private string _tutorialFSM = string.Empty;
    
    [SerializeField]
    [TableParameter( "Aggressor portal attack cost", 46, DEFAULT_GROUP, TableSerializer.Option.None)]
    [ProtoMember (47)]
    private int _agressorPortalAttackCost = 1;
    
    [SerializeField]
    [TableParameter( "Aggressor portal reward", 47, DEFAULT_GROUP, TableSerializer.Option.None)]
    [ProtoMember (48)]
    private int _agressorPortalReward = 8;
    
    [SerializeField]
    [ProtoMember (51)]
    private bool _generatePassiveAbilitiesForEnemies = true;

    [SerializeField]
    [TableParameter( "Expand Number of Blocks", 32, DEFAULT_GROUP, TableSerializer.Option.None)]
    [ProtoMember (52)]
    private int _expandNumberOfBlocks = 10;

    [TableParameter( "Expand price", 33, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember (53)]
    private int _expandPrice = 30;

    [SerializeField]
    [ProtoMember (54)]
    private bool _skipBriefing = false;

    [SerializeField]
    [ProtoMember (55)]
    private List<SharedTypes.ZoneReward> _zoneRewards = new List<SharedTypes.ZoneReward>();

    [SerializeField]
    [ProtoMember (58)]
    private SharedTypes.GameFeature _enabledFeatures = SharedTypes.GameFeature.All;

    [TableParameter( "PvP strong interval chance", 35, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember (59)]
    private int _pvpStrongIntervalChance = 12;

    /// <summary>
    /// The values tagged with BTEST_GROUP are grouped apart from the DEFAULT_GROUP values in the
    /// table export.
    /// </summary>
    [SerializeField]
    [TableParameter( "BTEST_Starting_Ether", 36, BTEST_GROUP, TableSerializer.Option.None)]
    [ProtoMember(60)]
    private int _bTestStartingEther = 100;

    [TableParameter( "BTEST_Starting_FriendPoints", 37, BTEST_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(61)]
    private int _bTestStartingFriendPoints = 100;

    [TableParameter( "BTEST_Player_Army_Effect", 38, BTEST_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(62)]
    private int _bTestPlayerArmyEffect = 100;

    [SerializeField]
    [ProtoMember(63)]
    [TableParameter( "BTEST_Additional_Units_Number", 39, BTEST_GROUP, TableSerializer.Option.None)]
    private int _bTestAdditionalUnitsNumber = 5;

    [SerializeField]
    [ProtoMember(64)]
    [TableParameter( "BTEST_Additional_Units_Level", 40, BTEST_GROUP, TableSerializer.Option.None)]
    private int _bTestAdditionalUnitsLevel = 20;

    [SerializeField]
    [ProtoMember (65)]
    private bool _dialogBlackout = true;

    [TableParameter( "Keys for a chest", 42, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember (66)]
    private int _numberOfKeysForChest;

    [TableParameter( "Chest spawn chance", 41, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField, ProtoMember(67)]
    private int _firstChestChance;

    /// <summary>
    /// Chest ids set on this mission. When the list is empty, finalChestList falls back to the
    /// episode and then to the reference mission.
    /// </summary>
    [SerializeField, ProtoMember(71)]
    private List<int> _chestList = new List<int>();

    [SerializeField]
    [ProtoMember(72)]
    private bool _overrideRarePoolChance = false;

    [SerializeField]
    [ProtoMember(73)]
    private float _rarePoolChance = 0f;

    /// <summary>
    /// Defaults to Override; the two enum values are Override (0) and Add (1).
    /// </summary>
    [SerializeField]
    [ProtoMember(74)]
    private RarePoolDefType _rarePoolDefType = RarePoolDefType.Override;

    [ProtoMember(75)]
    [SerializeField]
    private PassiveAbilityGenerator _passiveAbilityGenerator = new PassiveAbilityGenerator();

    /// <summary>
    /// -1 by default, which leaves unitDropReferenceMission null unless a mission with that id
    /// exists in storage.
    /// </summary>
    [ProtoMember(76)]
    [SerializeField]
    private int _unitDropReferenceMissionId = -1;

    [ProtoMember(77)]
    [SerializeField]
    private string og_id_live = string.Empty;

    [TableParameter( "Ex. fusion ref. level", 46, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(78)]
    private int _excellentFusionRefLevel = 3;

    [SerializeField]
    [ProtoMember(79)]
    [TableParameter( "Ether. creature ref. level", 47, DEFAULT_GROUP, TableSerializer.Option.None)]
    private int _etherCreatureRefFactor = 3;

    [ProtoMember(82)]
    [SerializeField]
    [TableParameter("PromoDropChance", 300)]
    private float _promoPoolChance = 0f;

    [ProtoMember(84)]
    [SerializeField]
    [TableParameter("EtherWind DoubleDrop ChanÅe", 50, DEFAULT_GROUP, TableSerializer.Option.None)]
    private int _doubleDropChance;

    [ProtoMember(87)]
    [SerializeField]
    private bool _dropCrystalsOnReplay = true;

    [ProtoMember(88)]
    [SerializeField]
    private bool _dropEtherWindOnReplaly = true;

    [TableParameter( "Three Alive Unit Gold Bonus", 53, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(89)]
    private int _allUnitsAliveGoldBonus;

    [ProtoMember(90)]
    [SerializeField]
    private SharedTypes.EventDifficulty _eventDifficulty;

    [TableParameter( "Jokers", 54, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(91)]
    private int _jokerCount = 5;

    [TableParameter( "JokerDropRangeMin", 55, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(92)]
    private int _jokerDropRangeMin = 1;

    [TableParameter( "JokerDropRangeMax", 56, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(93)]
    private int _jokerDropRangeMax = 5;

    [TableParameter( "JokerPriceCoeff", 57, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(94)]
    private float _jokerPriceCoeff = 1.0f;

    [TableParameter( "Two units alive gold bonus", 58, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(95)]
    private int _twoUnitsAliveGoldBonus;

    [TableParameter( "One unit alive gold bonus", 59, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(96)]
    private int _oneUnitsAliveGoldBonus;

    [TableParameter( "StartingGold", 61, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(98)]
    private int _startingGold = 3;

    [TableParameter( "BoosterLvlDrop", 62, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(99)]
    private int _boosterLvlDrop = 1;

    [TableParameter( "PortalBlockRangeMin", 62, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(100)]
    private int _portalBlockRangeMin = 15;

    [TableParameter( "PortalBlockRangeMax", 63, DEFAULT_GROUP, TableSerializer.Option.None)]
    [SerializeField]
    [ProtoMember(101)]
    private int _portalBlockRangeMax = 25;

    [ProtoMember(102)]
    [SerializeField]
    private List<int> _streakEffectStepByChest = new List<int>();

    [ProtoMember(111)]
    [SerializeField]
    private bool _dropOnlyOneChestAfterComplete = true;

    [ProtoMember(112)]
    [SerializeField]
    private bool _showTapToContinueLabel = true;

    [SerializeField]
    [ProtoMember(113)]
    private EffectRange _dungeonWeakInterval = new EffectRange(0, 0);

    [SerializeField]
    [ProtoMember(114)]
    private EffectRange _dungeonStrongInterval = new EffectRange(0, 0);

    [ProtoMember(115)]
    [SerializeField]
    private bool _overrideLocalPoolChance = false;
    
    [ProtoMember(116)]
    [SerializeField]
    private float _localPoolChance = 0f;

    /// <summary>
    /// QuestType and LifeBasePrice pass int.MaxValue as the second TableParameter argument and
    /// leave out the group and option arguments.
    /// </summary>
    [TableParameter("QuestType", int.MaxValue)]
    [SerializeField]
    [ProtoMember(118)]
    private QuestType _questType;

    [SerializeField]
    [ProtoMember(117)]
    private int _promoPoolList = -1;

    [ProtoMember(119)]
    [SerializeField]
    private bool _valentineEvent = false;

    [SerializeField]
    [ProtoMember(120)]
    private string _devName = string.Empty;

    [SerializeField]
    [ProtoMember(121)]
    private bool _showStoryDialogsOnce = true;

    [TableParameter( "LifeBasePrice", int.MaxValue)]
    [SerializeField]
    [ProtoMember(122)]
    private int _lifeBasePrice;

    /// <summary>
    /// The building list has no ProtoMember tag, so it is saved only through Unity serialization.
    /// </summary>
    [SerializeField]
    private BuildingList _buildingList =  new BuildingList();

    #endregion //Data
    
    #region Static methods

    /// <summary>
    /// Looks the mission up in the shared StorageBase&lt;GameMission&gt; instance; every link
    /// property on this class goes through here.
    /// </summary>
    public static GameMission Get(int id)
    {
        return StorageBase<GameMission>.Instance.Get(id);
    }
    
    /// <summary>
    /// Maps mission id to its position along the main route. It is built on first use and then kept
    /// for the whole run.
    /// </summary>
    private static Dictionary<int, int> m_cachedMissionsOrder;

    /// <summary>
    /// Looks the id up in missionsOrder. For example, the first mission of the first episode gives
    /// 0, and a side mission, or any id off the main route, gives -1.
    /// </summary>
    public static int GetOrder(int id) {
        if(missionsOrder.ContainsKey(id))
            return missionsOrder[id];
        return -1;
    }

    /// <summary>
    /// On first access, starts at the first mission of episode 0 and follows nextMainMission across
    /// episodes, numbering each mission 0, 1, 2 and so on until the chain ends. Later calls return
    /// the stored dictionary.
    /// </summary>
    public static Dictionary<int, int> missionsOrder
    {
        get
        {
            if (m_cachedMissionsOrder == null)
            {
                // Needs GameParamStorage.gameEpisodes to hold at least one episode, because index
                // 0 is read directly.
                GameMission levelOne = StorageBase<GameMission>.Instance.Get(GameParamStorage.gameEpisodes[0]._firstMissionId);
                m_cachedMissionsOrder = new Dictionary<int, int>();
                GameMission lastMission = levelOne;
                int i = 0;
                
                while (true)
                {
                    // The cache field is assigned before the loop, so this nested read of
                    // missionsOrder returns the dictionary being filled instead of starting the
                    // build again.
                    missionsOrder.Add(lastMission.Id, i);
                    if (lastMission.nextMainMission != null)
                    {
                        lastMission = lastMission.nextMainMission;
                        i++;
                    }
                    else
                        break;
                }
            }

            return m_cachedMissionsOrder;
        }
    }
    
    /// <summary>
    /// Checks the storage for the id without fetching it; unitDropReferenceMission uses it before
    /// calling Get.
    /// </summary>
    public static bool Exist(int id)
    {
        return StorageBase<GameMission>.Instance.Contains(id);
    }
    
    /// <summary>
    /// Public read of _unlocksUnit; getUnlockedUnits collects it from each earlier mission.
    /// </summary>
    public int UnlocksUnit {
        get
        {
            return _unlocksUnit;
        }
    }

    #endregion
    
    #region Properties
    
    #region Common properties
    public bool nonReplayable {
        get { return _nonReplayable; }
    }
    
    public SharedTypes.SettingType setting {
        get { return _setting; }
        set { _setting = value; }
    }
    
    public int NumberOfLives {
        get { return _numberOfLives; }
    }
    
    public ReadOnlyCollection<int> layouts {
        get { return _layouts.AsReadOnly(); }
    }
    
    public ReadOnlyCollection<string> storyDialogImages {
        get { return _storyDialogImages.AsReadOnly(); }
    }
    
    public int maxSize {
        get { return _maxSize; }
    }
    
    public int blockCost {
        get { return _blockCost; }
    }
    
    public int blockRepickCost {
        get { return _blockRepickCost; }
    }
    
    public int leftOverBlockEtherReward {
        get { return _leftOverBlockEtherReward; }
    }

    public float leftOverBlocksCoeff
    {
        get { return _leftOverBlocksCoeff; }
    }

    public int unitMinLevel {
        get { return _unitMinLevel; }
    }
    
    public int unitMaxLevel {
        get { return _unitMaxLevel; }
    }

    public SharedTypes.UnitDropConfiguration globalUnitsOverridePool
    {
        get { return _globalUnitsOverridePool; }
    }

    public SharedTypes.UnitDropConfiguration rareUnitsPool
    {
        get { return _rareUnitsPool; }
    }
    
    public int doubleDropChance {
        get { return _doubleDropChance; }
    }
    
    public int zoneEtherReward {
        get { return _zoneEtherReward; }
    }
    
    public int shifterBossMinBlocks {
        get { return _shifterBossMinBlocks; }
    }
    
    /// <summary>
    /// Weak maps to the weak range and Strong to the strong range; any other value falls back to
    /// the weak range.
    /// </summary>
    public EffectRange getPvPInterval(SharedTypes.PvPIntervalType intervalType)
    {
        switch (intervalType)
        {
            case SharedTypes.PvPIntervalType.Weak:
                return pvpWeakInterval;
            case SharedTypes.PvPIntervalType.Strong:
                return pvpStrongInterval;
            default:
                return pvpWeakInterval;
        }
    }

    public EffectRange pvpWeakInterval
    {
        get { return _pvpWeakInterval; }
    }

    public EffectRange pvpStrongInterval
    {
        get { return _pvpStrongInterval; }
    }

    public int allUnitsAliveGoldBonus
    {
        get { return _allUnitsAliveGoldBonus; }
    }

    public int twoUnitsAliveGoldBonus
    {
        get { return _twoUnitsAliveGoldBonus; }
    }
    
    public int oneUnitAliveGoldBonus
    {
        get { return _oneUnitsAliveGoldBonus; }
    }
    
    public int pvpVictoryGoldReward {
        get { return _pvpGoldReward; }
    }
    
    public int pvpDefeatGoldReward {
        get { return _pvpDefeatGoldReward; }
    }
    
    public SharedTypes.ComplexPrice enemyChangePrice {
        get { return _enemyChangePrice; }
    }
    
    #endregion
    
    #region Event mission properties
    
    public ReadOnlyCollection<int> streakEffectStepByChest
    {
        get { return _streakEffectStepByChest.AsReadOnly(); }
    }

    /// <summary>
    /// Clamps chestNumber to the last entry. With steps [2, 4, 6], chest 1 gives 4 and chest 5
    /// gives 6. An empty list gives 0.
    /// </summary>
    public int getStreakEffectStepByChest(int chestNumber)
    {
        if (streakEffectStepByChest.Count == 0)
            return 0;

        return streakEffectStepByChest.Count <= chestNumber
            ? streakEffectStepByChest[streakEffectStepByChest.Count - 1]
            : streakEffectStepByChest[chestNumber];
    }

    public int numberOfKeysForChest
    {
        get { return _numberOfKeysForChest; }
    }
    
    public int firstChestChance {
        get { return _firstChestChance; }
    }
    
    public bool portalsEnabled {
        get { return _portalsEnabled; }
    }
    
    public EffectRange agressorPortalWeakInterval {
        get { return _agressorPortalWeakInterval; }
    }
    
    public EffectRange agressorPortalStrongInterval {
        get { return _agressorPortalStrongInterval; }
    }
    
    public string TutorialFSM {
        get { return _tutorialFSM; }
    }
    
    public int agressorPortalReward {
        get { return _agressorPortalReward; }
    }
    
    public bool generatePassiveAbilitiesForEnemies {
        get { return _generatePassiveAbilitiesForEnemies; }
    }

    public ReadOnlyCollection<DialogDataEntry> storyData
    {
        get { return _storyData.AsReadOnly(); }
    }

    public int expandNumberOfBlocks {
        get { return _expandNumberOfBlocks; }
    }

    public int expandPrice {
        get { return _expandPrice; }
    }

    public bool skipBriefing {
        get { return _skipBriefing; }
    }

    public bool storyDialogAuto {
        get { return _storyDialogAuto; }
    }

    public bool dialogBlackout {
        get { return _dialogBlackout; }
    }

    public bool showTapToContinueLabel {
        get { return _showTapToContinueLabel; }
    }

    public SharedTypes.GameFeature enabledFeatures {
        get { return _enabledFeatures; }
    }

    public ReadOnlyCollection<SharedTypes.ZoneReward> zoneRewards {
        get { return _zoneRewards.AsReadOnly(); }
    }

    public int pvpStrongIntervalChance {
        get { return _pvpStrongIntervalChance; }
    }

    public int bTestStartingEther {
        get { return _bTestStartingEther; }
    }

    public int bTestStartingFriendPoints {
        get { return _bTestStartingFriendPoints; }
    }

    public int bTestPlayerArmyEffect {
        get { return _bTestPlayerArmyEffect; }
    }

    public int bTestAdditionalUnitsNumber {
        get { return _bTestAdditionalUnitsNumber; }
    }

    public int bTestAdditionalUnitsLevel {
        get { return _bTestAdditionalUnitsLevel; }
    }

    public EffectRange dungeonWeakInterval
    {
        get { return _dungeonWeakInterval; }
    }
    
    public EffectRange dungeonStrongInterval
    {
        get { return _dungeonStrongInterval; }
    }

    public ReadOnlyCollection<int> chestList
    {
        get { return _chestList.AsReadOnly(); }
    }

    /// <summary>
    /// Tries each source in turn and returns the first non-empty chest list: this mission, its
    /// episode, the reference mission, and finally the reference mission's episode. With no
    /// reference mission it returns an empty list.
    /// </summary>
    public ReadOnlyCollection<int> finalChestList
    {
        get
        {
            if (chestList.Count > 0)
                return chestList;

            if (episode.chestList.Count > 0)
                return episode.chestList;

            if (unitDropReferenceMission == null)
                return new List<int>().AsReadOnly();

            if (unitDropReferenceMission.chestList.Count > 0)
                return unitDropReferenceMission.chestList;

            return unitDropReferenceMission.episode.chestList;
        }
    }

    public bool overrideRarePoolChance
    {
        get { return _overrideRarePoolChance; }
    }

    public float rarePoolChance
    {
        get { return _rarePoolChance; }
    }

    public bool overrideLocalPoolChance
    {
        get { return _overrideLocalPoolChance; }
    }

    public float localPoolChance
    {
        get { return _localPoolChance; }
    }

    public RarePoolDefType rarePoolDefType
    {
        get { return _rarePoolDefType; }
    }

    /// <summary>
    /// Uses the mission's own generator unless it reports IsEmpty, in which case the episode's
    /// generator is used.
    /// </summary>
    public PassiveAbilityGenerator actualPassiveAbilityGenerator
    {
        get
        {
            if (!_passiveAbilityGenerator.IsEmpty) 
                return _passiveAbilityGenerator;

            return episode.passiveAbilityGenerator;
        }
    }

    /// <summary>
    /// Null unless the stored id exists in mission storage, so callers such as finalChestList must
    /// check for null.
    /// </summary>
    public GameMission unitDropReferenceMission
    {
        get { return Exist(_unitDropReferenceMissionId) ? Get(_unitDropReferenceMissionId) : null; }
    }
    
    public int excellentFusionRefLevel {
        get { return _excellentFusionRefLevel; }
    }
    
    public int etherCreatureRefFactor {
        get { return _etherCreatureRefFactor; }
    }
    
    public float promoPoolChance {
        get { return _promoPoolChance; }
    }
    
    public SharedTypes.EventDifficulty eventDifficulty {
        get { return _eventDifficulty; }
    }
    
    public int boosterLvlDrop {
        get { return _boosterLvlDrop; }
    }
    
    public int jokerCount {
        get { return _jokerCount; }
    }
    
    public int jokerDropRangeMin {
        get { return _jokerDropRangeMin; }
    }
    
    public int jokerDropRangeMax {
        get { return _jokerDropRangeMax; }
    }
    
    public float jokerPriceCoeff {
        get { return _jokerPriceCoeff; }
    }
    
    public int startingGold {
        get { return _startingGold; }
    }
    
    public int portalBlockRangeMin {
        get { return _portalBlockRangeMin; }
    }
    
    public int portalBlockRangeMax {
        get { return _portalBlockRangeMax; }
    }
    
    public bool valentineEvent {
        get { return _valentineEvent; }
    }
    
    public bool showStoryDialogsOnce {
        get { return _showStoryDialogsOnce; }
    }
    /// <summary>
    /// Returns og_id_live when the live app flag is set and og_id otherwise.
    /// </summary>
    public string OGId {
        get {
            if(Social.FBOpenGraph.LiveApp)
            {
                return og_id_live;
            }

            return og_id;
        }
    }
    
    public bool dropCrystalsOnReplay {
        get { return _dropCrystalsOnReplay; }
    }
    
    public bool dropEtherWindOnReplay {
        get { return _dropEtherWindOnReplaly; }
    }
    
    public bool dropOnlyOneChestAfterComplete {
        get { return _dropOnlyOneChestAfterComplete; }
    }
    
    public int etherForPassiveAbility {
        get { return _etherForPassiveAbility; }
    }
    
    public BuildingList buildings{
        get { return _buildingList; }
    }
    
    /// <summary>
    /// Resolved through StoreItemData.Get on each read; the stored id is -1 unless set.
    /// </summary>
    public StoreItemData promoPoolList {
        get { return StoreItemData.Get(_promoPoolList); }
    }
    
    public int questEtherReward {
        get { return _questEtherReward; }
    }
    
    public int bossReferenceEffect {
        get { return _bossReferenceEffect; }
    }
    
    public int lifeBasePrice {
        get { return _lifeBasePrice; }
    }
    
    public GameMission.QuestType questType {
        get { return _questType; }
    }
    
    public Veltelix.BattleLogic.GlyphGenerator glyphGenerator {
        get { return _glyphGenerator; }
    }
    #endregion

    /// <summary>
    /// The numeric values are stored in serialized data, so existing members must keep their
    /// numbers.
    /// </summary>
    public enum RarePoolDefType
    {
        Override = 0,
        Add = 1
    }

    public enum QuestType
    {
        Mandatory, 
        Optional
    }
    #endregion //Properties

    /// <summary>
    /// Holds a pair of whole-number bounds. The constructor stores both values exactly as given,
    /// and the class exposes them only for reading.
    /// </summary>
    [System.Serializable]
    [ProtoContract]
    public class EffectRange
    {
        public EffectRange(int minValue, int maxValue)
        {
            _minValue = minValue;
            _maxValue = maxValue;
        }

        [SerializeField]
        [ProtoMember(1)]
        private int _minValue;

        [SerializeField]
        [ProtoMember(2)]
        private int _maxValue;

        public int minValue
        {
            get { return _minValue; }
        }

        public int maxValue
        {
            get { return _maxValue; }
        }
    }
    
    /// <summary>
    /// Starts with the units enabled at each step of GameParamStorage.unitDropParam.unlockedUnits,
    /// tagged with that step's index. It then walks back through previousMission, crossing
    /// episodes, and adds each earlier mission's unlocked unit with its episodeIndex. The current
    /// mission's own unlock is not included.
    /// </summary>
    public ReadOnlyCollection<UserStats.UnitUnlocked> getUnlockedUnits()
    {
        List<UserStats.UnitUnlocked> list = new List<UserStats.UnitUnlocked>();
        for (int i = 0; i < GameParamStorage.unitDropParam.unlockedUnits.Count; i++)
        {
            foreach (SharedTypes.UnitDropOption optional  in GameParamStorage.unitDropParam.unlockedUnits[i].enabledUnits)
                list.Add(new UserStats.UnitUnlocked(optional.unitId, i));
        }
        
        // Starts from the previous mission, so only missions already behind this one add units.
        GameMission last = previousMission;
        
        while (last != null)
        {
            int missionUnitId = last.UnlocksUnit;
            // Missions whose UnlocksUnit is -1, or any id UnitData does not know, add nothing.
            if (UnitData.Exist(missionUnitId))    
                list.Add(new UserStats.UnitUnlocked(missionUnitId, last.episodeIndex));
            last = last.previousMission;
        }
        
        return list.AsReadOnly();
    }
    
    /// <summary>
    /// Returns the first mission of the first episode in gameEpisodes, or null when the list is
    /// empty.
    /// </summary>
    public static GameMission firstMainMission
    {
        get
        {
            foreach(GameEpisode episode in GameParamStorage.gameEpisodes)
                return episode.firstMission;

            return null;
        }
    }

    /// <summary>
    /// Finds a mission by episode position and main-route step. An episode index outside the list
    /// gives null.
    /// </summary>
    public static GameMission getMission(int episodeIndex, int missionIndex)
    {
        ReadOnlyCollection<GameEpisode> gameEpisodes = GameParamStorage.gameEpisodes;

        if (episodeIndex < 0 || episodeIndex >= gameEpisodes.Count)
            return null;

        GameMission mission = gameEpisodes[episodeIndex].firstMission;
        // Follows entry 0 of nextMissionsInEpisode, one step per remaining count. In an episode of
        // 3 missions, missionIndex 5 stops after 2 steps with 3 steps left, so the result is null.
        // A negative missionIndex also gives null.
        for(; missionIndex > 0 && mission.nextMissionsInEpisode.Count > 0;
              mission = mission.nextMissionsInEpisode[0], missionIndex--);

        return missionIndex != 0 ? null : mission;
    }

    /// <summary>
    /// Scans every stored episode and keeps those of type Event, in storage order; the list is
    /// built anew on each call.
    /// </summary>
    public static ReadOnlyCollection<GameEpisode> getEventEpisodeList()
    {
        List<GameEpisode> list = new List<GameEpisode>();
        foreach (GameEpisode episode in StorageBase<GameEpisode>.Instance.Items)
        {
            if (episode.type == GameEpisode.Type.Event)
            {
                list.Add(episode);
            }
        }
        return list.AsReadOnly();
    }
}
