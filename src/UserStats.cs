/*
 * Holds one player's saved profile: currencies, mission and episode progress, tutorial flags,
 * purchase and store state, and assorted counters. Each persisted property is mapped twice, to a
 * BSON element name through BsonElement and to a numeric id through Member, and currency-like
 * values are stored through Integrity.encode and read back through Integrity.decode. The resource
 * methods dispatch on UserResource to read, add, subtract, overwrite or check those values, and
 * increments and decrements report the applied change through OnResourceChange. OnLocationComplete
 * is the main progress path: it updates play counters, records completed missions and episodes,
 * unlocks the next main mission and dispatches game events, then clears the current mission state.
 * The deserialization callbacks fill in defaults for the two members whose absence in stored data
 * they track.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ether;
using Ether.Events;
using Logic;
using JsonFx.Json;
using MongoDB.Bson.Serialization.Attributes;
using Social;
using SharedTypes;
using static Spark;
using UnityEngine;

[BsonIgnoreExtraElements]
public class UserStats : IVersioned, IDataSyncData, ICallbacks
{
	/// <summary>
	/// Shared by every instance for warnings about unsupported resources and for boss lookups;
	/// assigned once in the static constructor.
	/// </summary>
	private readonly static Common.Logger.Logger _log;

	private int m_revision;

    private List<PlayerWebEventData> m_clientEventBuffer = new List<PlayerWebEventData>();

    private string m_playerName = string.Empty;

    private string m_avatar = string.Empty;

    /// <summary>
    /// The integer currency fields below (gold, ether, friend points, crystals, ether wind, jokers,
    /// blocks, lives) are only written through their properties, which pass values through
    /// Integrity.encode, so the raw field is not the player-visible amount.
    /// </summary>
    private int m_gold;

    private int m_ether;

    private int m_friendPoint;

    private int m_crystals;

    private int m_etherWind;

    private int m_joker;

    private int m_blocks;

    private int m_lives;

    /// <summary>
    /// Uses -1 to mean no mission is being played; OnLocationComplete resets it to -1 after each
    /// run.
    /// </summary>
    private int m_currentMission = -1;

    /// <summary>
    /// Starts at -1 and is raised by OnLocationComplete to the id of the next main mission whenever
    /// a new mission in a normal episode is completed.
    /// </summary>
    private int m_maxUnlockedMainMissionId = -1;

    private int m_locationsTotal;

    private int m_locationsCompleted;

    /// <summary>
    /// Initialised to the current UTC time, so a fresh profile reports its creation moment until a
    /// save overwrites it.
    /// </summary>
    private DateTime m_lastSaveTime = DateTime.UtcNow;

    /// <summary>
    /// Initialised to -1, unlike LastSaveTime, which starts at the current UTC time.
    /// </summary>
    private int m_lastSaveOnlineTime = -1;

    private int m_tutorialStage;

    private bool m_firstTutorialCompleted;

    private bool m_tutorialCompleted;

    /// <summary>
    /// The constructor replaces this -1 with the current tutorial version; AfterDeserialize may
    /// replace it again with 0.
    /// </summary>
    private int m_tutorialVersion = -1;

    private bool m_lastEpisodeDialogShow;

    private List<int> m_discoveredUnits = new List<int>();

    private int m_blockCountTotal;

    private bool m_cheater;

    private int m_debugRestarts;

    private List<int> m_missionIdToShowDialog = new List<int>();

    private List<UnitUnlocked> m_unlockedUnits = new List<UnitUnlocked>();

    private int m_lastLayoutId = -1;

    /// <summary>
    /// Starts as an empty array rather than null, so readers of MissionData get a zero-length array
    /// on a new profile.
    /// </summary>
    private byte[] m_missionData = new byte[0];

    private float m_timeInGame;

    private UserAchievmentsStorage m_achStorage = new UserAchievmentsStorage();

    private int m_etherWindCooldownTimeLeft;

    private int m_selectedEpisodeId = -1;

    private List<int> m_completedMissions = new List<int>();

    private List<int> m_completedEpisodes = new List<int>();

    private List<CompletedMissionInfo> m_completedMissionsInfo = new List<CompletedMissionInfo>();

    private InboxCounters m_inboxCounters = new InboxCounters();

    private PvPIntervalType m_pvpIntervalType;

    private int m_chestKeyNumber = -1;

    private List<ZoneReward> m_zoneRewards = new List<ZoneReward>();

    private List<int> m_uniqueUnits = new List<int>();

    private Mailbox m_mBox = new Mailbox();

    private int m_chestNumber = -1;

    private int m_totalPurchases;

    private int m_totalSpending;

    private int m_firstPurchaseTs;

    private int m_lastPurchaseTs;

    private int m_crystalsToday;

    private int m_lastPurchaseId = -1;

    private int m_lastDayCrystals = -1;

    private int m_allDaysCrystals;

    private int m_etherWindToday;

    private List<StoreItemState> m_storeItemStates = new List<StoreItemState>();

    private bool m_offerTutorialWasShown;

    private List<OfferState> m_offerStateList = new List<OfferState>();

	private int m_aa_lastOfferId = -1;

    private int m_purchaseNumber;

    private int m_currentEventId = -1;

    private RateUsState rate_us_state = new RateUsState();

    private List<int> m_completedEvents = new List<int>();

    /// <summary>
    /// Starts true, so a new profile counts as a guest until SetPlayerName is called.
    /// </summary>
    private bool m_guest_name = true;

    private int m_lastDaily = -1;

    private List<int> m_dailyRewards = new List<int>();

    private List<int> m_acceptedFbInviteRewards = new List<int>();

    /// <summary>
    /// Compared with the downloaded revision in AnyNewGoods; both start at -1, so a new profile
    /// reports no new goods.
    /// </summary>
    private int m_lastViewedStoreRevision = -1;

    private int m_lastDownloadedRevision = -1;

    /// <summary>
    /// Defaults to true, so the message is enabled until something clears it.
    /// </summary>
    private bool m_defenderPortalShowMessage = true;

    private long m_ts;

    private MessageState m_lastBossDefeated;

    private bool m_IAPVioaltion;

    private List<LootCounterNew> m_lootCounters = new List<LootCounterNew>();

    private bool m_migrateGoodsLocal;

    private int m_maxMissionHintIndex;

    private List<GoodsIdToProcess> m_goodsToProcess = new List<GoodsIdToProcess>();

    private List<int> m_reportedMissions = new List<int>();

    private List<string> m_claimedQuests = new List<string>();

    private int m_lastArenaPickNum = -1;

    /// <summary>
    /// Backs PvpMatchmakingHistory, which BsonIgnore keeps out of the BSON document even though it
    /// still carries a Member id.
    /// </summary>
    private List<uint> m_pvpMatchmakingHistory = new List<uint>();

    private bool m_autoBattleEnabled;

    private bool m_arenaTutorialCompleted;

    private bool m_approveStatus;

    private int m_lastMessServerTime;

    private PvPArenaRewardMessage m_lastPvpArenaReward;

    private DateTime m_firstLoginTime = default(DateTime);

    private string m_userDefinedName = string.Empty;

    private int m_lastNotificationRevision = -1;

    private int m_lastMissionId = -1;

    private Dictionary<int, int> m_whatsNewPageCounters = new Dictionary<int, int>();

    private bool m_shopTutorialCompleted;

    private int m_thisSessionLoginTime;

    private float m_lastSessionDuration;

    /// <summary>
    /// Set by AfterSetValue when member 95 (TutorialVersion) is read during deserialization;
    /// AfterDeserialize uses it to tell a stored value from the constructor default.
    /// </summary>
    private bool TutorialVerison_Deserialized;

    /// <summary>
    /// Set by AfterSetValue when member 101 (ArenaTutorialCompleted) is read; lets AfterDeserialize
    /// fill that flag only when stored data lacked it.
    /// </summary>
    private bool ArenaTutorialCompleted_Deserialized;

    /// <summary>
    /// These string constants repeat, one by one, the element names written as literals in the
    /// BsonElement attributes below; the attributes do not reference them, so renaming a stored key
    /// means editing both places by hand, and changing a name breaks reading of data already stored
    /// under the old key.
    /// </summary>
    [BsonIgnore]
	public const string DEVICE_ID = "dev_id";

	[BsonIgnore]
	public const string REVISION = "revision";

	[BsonIgnore]
	public const string CLIENT_EVENT_BUFFER = "clienteventbuffer";

	[BsonIgnore]
	public const string PLAYER_NAME = "name";

	[BsonIgnore]
	public const string GOLD = "gold";

	[BsonIgnore]
	public const string BLOCKS = "blocks";

	[BsonIgnore]
	public const string ETHER = "ether";

	[BsonIgnore]
	public const string LOCATIONSDONE = "locationsdone";

	[BsonIgnore]
	public const string LOCATIONSCOMPLETED = "locationscompleted";

	[BsonIgnore]
	public const string LASTSAVETIME = "lastsavetime";

	[BsonIgnore]
	public const string TUTORIALSTAGE = "tutorialstage";

	[BsonIgnore]
	public const string DISCOVEREDUNITS = "discoveredunits";

	[BsonIgnore]
	public const string BLOCKCOUNTTOTAL = "blockcounttotal";

	[BsonIgnore]
	public const string MISSIONDATA = "missiondata";

	[BsonIgnore]
	public const string CHEATER = "cheater";

	[BsonIgnore]
	public const string LASTEPISODEDIALOGSHOWN = "maxepisodedialogshown";

	[BsonIgnore]
	public const string UNLOCKEDUNITS = "unlockedunits";

	[BsonIgnore]
	public const string TIMEINGAME = "timeingame";

	[BsonIgnore]
	public const string LASTLAYOUT = "lastlayout";

	[BsonIgnore]
	public const string ACHIEVMENTS_STORAGE = "ach_store";

	[BsonIgnore]
	public const string CURRENT_MISSION = "current_mission";

	[BsonIgnore]
	public const string COMPLETED_MISSIONS = "completed_missions";

	[BsonIgnore]
	public const string SELECTED_EPISODE = "selected_episode";

	[BsonIgnore]
	public const string MISSION_REPLAY_COUNTS = "completed_missions_info";

	[BsonIgnore]
	public const string LIVES = "lives";

	[BsonIgnore]
	public const string INBOX_COUNTERS = "inbx_cntrs";

	[BsonIgnore]
	public const string FRIEND_POINTS = "fp";

	[BsonIgnore]
	public const string PVP_INTERVAL_TYPE = "pvp_int_t";

	[BsonIgnore]
	public const string MAX_UNLOCKED_MAIN_MISSION_ID = "max_mission";

	[BsonIgnore]
	public const string FIRST_TUTORIAL_COMPLETED = "first_tutorial_completed";

	[BsonIgnore]
	public const string DEBUG_RESTARTS = "debug_restarts";

	[BsonIgnore]
	public const string AVATAR = "avatar";

	[BsonIgnore]
	public const string COMPLETED_EPISODES = "completed_episodes";

	[BsonIgnore]
	public const string CHEST_KEY_NUMBER = "chest_key_num";

	[BsonIgnore]
	public const string ZONE_REWARDS = "zone_rewards";

	[BsonIgnore]
	public const string MISSION_TO_SHOW_DIALOG = "missiondialog";

	[BsonIgnore]
	public const string UNIQUE_UNITS = "uniqueUnits";

	[BsonIgnore]
	public const string MAIL_BOX = "mbox";

	[BsonIgnore]
	public const string OFFER_LIST = "offers";

	[BsonIgnore]
	public const string AA_LAST_OFFER_ID = "aa_lo";

	[BsonIgnore]
	public const string PURCHASE_NUMBER = "purchase_num";

	[BsonIgnore]
    public const string CURRENT_EVENT_ID = "current_event";

	[BsonIgnore]
    public const string COMPLETED_EVENTS = "completed_events";

	[BsonIgnore]
    public const string GUEST_FLAG = "gst_flg";

	[BsonIgnore]
    public const string CRYSTALS = "crystals";

	[BsonIgnore]
    public const string TUTORIAL_COMPLETED = "tutorial_completed";

	[BsonIgnore]
	public const string ETHER_WIND = "ether_wind";

	[BsonIgnore]
    public const string ETHER_WIND_COOLDOWN_TIME_LEFT = "ether_wind_cd";

	[BsonIgnore]
    public const string DAILY_REWARDS = "daily_rewards";

	[BsonIgnore]
    public const string LAST_DAILY = "lastDaily";

	[BsonIgnore]
    public const string RATE_US_STATE = "rate_us_state";

	[BsonIgnore]
    public const string CHEST_NUMBER = "chest_num";

	[BsonIgnore]
    public const string TOTAL_PURCHASES = "total_purchase";

	[BsonIgnore]
    public const string TOTAL_SPENDING = "total_spending";

	[BsonIgnore]
    public const string FIRST_PURCHASE_TS = "first_purchase_ts";

	[BsonIgnore]
    public const string LAST_PURCHASE_TS = "last_purchase_ts";

	[BsonIgnore]
	public const string CRYSTALS_TODAY = "crystals_today";

	[BsonIgnore]
    public const string LAST_DAY_CRYSTALS = "last_day";

	[BsonIgnore]
    public const string ETHER_WIND_TODAY = "ether_wind_today";

	[BsonIgnore]
    public const string ACCEPTED_FB_INVITE_REWARDS = "atd_fb_rew";

	[BsonIgnore]
    public const string LAST_VIEWED_STORE_REVISION = "lst_vd_s_rev";

	[BsonIgnore]
    public const string LAST_DOWNLOADED_STORE_REVISION = "lst_dwnd_rev";

	[BsonIgnore]
    public const string ALL_DAYS_CRYSTALS = "all_days_crystals";

	[BsonIgnore]
    public const string LAST_SAVE_ONLINE_TIME = "last_save_online";

	[BsonIgnore]
    public const string DEFENDER_PORTAL_SHOW_MESSAGE = "d_port_show_msg";

	[BsonIgnore]
    public const string TS = "ts";

	[BsonIgnore]
    public const string LAST_BOSS_DEFEATED = "last_boss_defeated";

	[BsonIgnore]
    public const string JOKERS = "jokers";

	[BsonIgnore]
    public const string IAP_VIOLATION = "iap_violation";

	[BsonIgnore]
    public const string MIGRATE_LOCAL = "mig_local";

	[BsonIgnore]
    public const string LOOT_COUNTERS = "loot_counters";

	[BsonIgnore]
    public const string HINT_INDEX = "hint_index";

	[BsonIgnore]
    public const string GOODS_TO_PROCESS = "goods_to_proc";

	[BsonIgnore]
    public const string TUTORIAL_VERSION = "tutorial_version";

	[BsonIgnore]
    public const string REPORTED_MISSIONS = "reported_missions";

	[BsonIgnore]
    public const string CLAIMED_QUESTS = "claimed_quests";

	[BsonIgnore]
    public const string LAST_ARENA_PICKNUM = "last_arena_pickNum";

	[BsonIgnore]
    public const string PVP_MATCHMAKING_HISTORY = "pvp_mm_history";

	[BsonIgnore]
    public const string AUTO_BATTLE_ENABLED = "auto_battle_enabled";

	[BsonIgnore]
    public const string ARENA_TUTORIAL_COMPLETED = "arena_tutorial_completed";

	[BsonIgnore]
    public const string APPROVE_STATUS = "approveStatus";

	[BsonIgnore]
	public const string LAST_MESSAGE_SERVER_TIME = "lastMessServerTime";

	[BsonIgnore]
	public const string LAST_PVP_ARENA_REWARD = "lastPvpArenaReward";

	[BsonIgnore]
	public const string USER_DEFINED_NAME = "userDefinedName";

	[BsonIgnore]
	public const string LAST_NOTIFICATION_REVISION = "lastNotif";

	[BsonIgnore]
	public const string LAST_MISSION_ID = "lastMisId";

	[BsonIgnore]
	public const string SHOP_TUTORIAL_COMPLETED = "shop_tutorial_completed";

	[BsonIgnore]
	public const string THIS_SESSION_LOGIN_TIME = "this_session_login_time";

	[BsonIgnore]
	public const string FIRST_LOGIN_TIME = "first_login_time";

	[BsonIgnore]
    public const string LAST_SESSION_DURATION = "last_session_duration";

	/// <summary>
	/// Unlike its neighbours, this constant has no BsonIgnore attribute.
	/// </summary>
	public const string WHATS_NEW_PAGE_COUNTERS = "wn_pg_counters";

	[BsonIgnore]
    public const string LAST_PURCHASE_ID = "lastPurchaseId";

	[BsonIgnore]
    public const string STORE_ITEM_STATES = "storeStates";

	[BsonIgnore]
    public const string TUTORIAL_OFFER = "tutOffer";

    /// <summary>
    /// Carries neither BsonElement nor Member.
    /// </summary>
    private LastMissionStatus m_lastMissionStatus;

	/// <summary>
	/// Auto-property with no backing field; a new instance holds null until it is set.
	/// </summary>
	[BsonElement("dev_id")]
	[Member(0)]
	public string DeviceId { get; set; }

	[BsonElement("revision")]
	[Member(1)]
	public int Revision
	{
		get
		{
			return this.m_revision;
		}
		set
		{
			this.m_revision = value;
		}
	}

	[Member(2)]
    [BsonElement("clienteventbuffer")]
    public List<PlayerWebEventData> ClientEventBuffer
	{
		get
		{
			return this.m_clientEventBuffer;
		}
		set
		{
			this.m_clientEventBuffer = value;
		}
	}

	[Member(3)]
	[BsonElement("name")]
	public string PlayerName
	{
		get
		{
			return this.m_playerName;
		}
		set
		{
			this.m_playerName = value;
		}
	}

	/// <summary>
	/// The getter returns Integrity.decode of the stored field and the setter stores
	/// Integrity.encode of the value, so arithmetic such as Gold += 5 decodes, adds and re-encodes
	/// in one step; the same pattern is used by Blocks, Ether, Lives, FriendPoints, Crystals,
	/// EtherWind, ChestNumber, crystalsToday, etherWindToday, allDaysCrystals and Jokers.
	/// </summary>
	[Member(4)]
	[BsonElement("gold")]
	public int Gold
	{
		get
		{
			return Integrity.decode(this.m_gold);
		}
		set
		{
			this.m_gold = Integrity.encode(value);
		}
	}

	[Member(5)]
	[BsonElement("blocks")]
	public int Blocks
	{
		get
		{
			return Integrity.decode(this.m_blocks);
		}
		set
		{
			this.m_blocks = Integrity.encode(value);
		}
	}

	[BsonElement("ether")]
	[Member(6)]
	public int Ether
	{
		get
		{
			return Integrity.decode(this.m_ether);
		}
		set
		{
			this.m_ether = Integrity.encode(value);
		}
	}

	/// <summary>
	/// Backed by m_locationsTotal; OnLocationComplete raises it on every call, whether the run was
	/// quit or not.
	/// </summary>
	[BsonElement("locationsdone")]
	[Member(11)]
	public int LocationsDone
	{
		get
		{
			return this.m_locationsTotal;
		}
		set
		{
			this.m_locationsTotal = value;
		}
	}

	/// <summary>
	/// Raised by OnLocationComplete only for runs that were not quit.
	/// </summary>
	[Member(12)]
	[BsonElement("locationscompleted")]
	public int LocationsCompleted
	{
		get
		{
			return this.m_locationsCompleted;
		}
		set
		{
			this.m_locationsCompleted = value;
		}
	}

	[Member(14)]
	[BsonElement("lastsavetime")]
	public DateTime LastSaveTime
	{
		get
		{
			return this.m_lastSaveTime;
		}
		set
		{
			this.m_lastSaveTime = value;
		}
	}

	[Member(15)]
	[BsonElement("tutorialstage")]
	public int TutorialStage
	{
		get
		{
			return this.m_tutorialStage;
		}
		set
		{
			this.m_tutorialStage = value;
		}
	}

	[BsonElement("discoveredunits")]
	[Member(16)]
	public List<int> DiscoveredUnits
	{
		get
		{
			return this.m_discoveredUnits;
		}
		set
		{
			this.m_discoveredUnits = value;
		}
	}

	[Member(17)]
	[BsonElement("blockcounttotal")]
	public int BlockCountTotal
	{
		get
		{
			return this.m_blockCountTotal;
		}
		set
		{
			this.m_blockCountTotal = value;
		}
	}

	[Member(22)]
	[BsonElement("missiondata")]
	public byte[] MissionData
	{
		get
		{
			return this.m_missionData;
		}
		set
		{
			this.m_missionData = value;
		}
	}

	[BsonElement("cheater")]
	[Member(23)]
	public bool Cheater
	{
		get
		{
			return this.m_cheater;
		}
		set
		{
			this.m_cheater = value;
		}
	}

	[Member(26)]
	[BsonElement("maxepisodedialogshown")]
	public bool LastEpisodeDialogShown
	{
		get
		{
			return this.m_lastEpisodeDialogShow;
		}
		set
		{
			this.m_lastEpisodeDialogShow = value;
		}
	}

	[Member(27)]
	[BsonElement("unlockedunits")]
	public List<UnitUnlocked> UnlockedUnits
	{
		get
		{
			return this.m_unlockedUnits;
		}
		set
		{
			this.m_unlockedUnits = value;
		}
	}

	[Member(28)]
	[BsonElement("timeingame")]
	public float TimeInGame
	{
		get
		{
			return this.m_timeInGame;
		}
		set
		{
			this.m_timeInGame = value;
		}
	}

	[Member(37)]
	[BsonElement("lastlayout")]
	public int LastLayoutId
	{
		get
		{
			return this.m_lastLayoutId;
		}
		set
		{
			this.m_lastLayoutId = value;
		}
	}

	[BsonElement("ach_store")]
	[Member(38)]
	public UserAchievmentsStorage UserAchievmentsStorage
	{
		get
		{
			return this.m_achStorage;
		}
		set
		{
			this.m_achStorage = value;
		}
	}

	[Member(39)]
	[BsonElement("current_mission")]
	public int CurrentMissionId
	{
		get
		{
			return this.m_currentMission;
		}
		set
		{
			this.m_currentMission = value;
		}
	}

	/// <summary>
	/// OnLocationComplete adds a mission id only once; IsEpisodeCompleted, EtherWindEnabled and
	/// AfterDeserialize all test membership in this list.
	/// </summary>
	[BsonElement("completed_missions")]
	[Member(40)]
	public List<int> CompletedMissions
	{
		get
		{
			return this.m_completedMissions;
		}
		set
		{
			this.m_completedMissions = value;
		}
	}

	[Member(41)]
	[BsonElement("selected_episode")]
	public int SelectedEpisodeId
	{
		get
		{
			return this.m_selectedEpisodeId;
		}
		set
		{
			this.m_selectedEpisodeId = value;
		}
	}

	/// <summary>
	/// Holds at most one entry per mission id while entries are added only through
	/// GetCurrentMissionInfo, which looks up before creating.
	/// </summary>
	[Member(43)]
	[BsonElement("completed_missions_info")]
	public List<CompletedMissionInfo> CompletedMissionsInfo
	{
		get
		{
			return this.m_completedMissionsInfo;
		}
		set
		{
			this.m_completedMissionsInfo = value;
		}
	}

	[BsonElement("lives")]
	[Member(44)]
	public int Lives
	{
		get
		{
			return Integrity.decode(this.m_lives);
		}
		set
		{
			this.m_lives = Integrity.encode(value);
		}
	}

	[Member(46)]
	[BsonElement("inbx_cntrs")]
	public InboxCounters InboxCounters
	{
		get
		{
			return this.m_inboxCounters;
		}
		set
		{
			this.m_inboxCounters = value;
		}
	}

	[BsonElement("fp")]
	[Member(47)]
	public int FriendPoints
	{
		get
		{
			return Integrity.decode(this.m_friendPoint);
		}
		set
		{
			this.m_friendPoint = Integrity.encode(value);
		}
	}

	[Member(48)]
	[BsonElement("pvp_int_t")]
	public PvPIntervalType PvPIntervalType
	{
		get
		{
			return this.m_pvpIntervalType;
		}
		set
		{
			this.m_pvpIntervalType = value;
		}
	}

	[BsonElement("max_mission")]
	[Member(49)]
	public int MaxUnlockedMainMissionId
	{
		get
		{
			return this.m_maxUnlockedMainMissionId;
		}
		set
		{
			this.m_maxUnlockedMainMissionId = value;
		}
	}

	[BsonElement("first_tutorial_completed")]
	[Member(50)]
	public bool FirstTutorialCompleted
	{
		get
		{
			return this.m_firstTutorialCompleted;
		}
		set
		{
			this.m_firstTutorialCompleted = value;
		}
	}

	[Member(51)]
	[BsonElement("debug_restarts")]
	public int DebugRestarts
	{
		get
		{
			return this.m_debugRestarts;
		}
		set
		{
			this.m_debugRestarts = value;
		}
	}

	[Member(52)]
	[BsonElement("avatar")]
	public string Avatar
	{
		get
		{
			return this.m_avatar;
		}
		set
		{
			this.m_avatar = value;
		}
	}

	[Member(53)]
	[BsonElement("completed_episodes")]
	public List<int> CompletedEpisodes
	{
		get
		{
			return this.m_completedEpisodes;
		}
		set
		{
			this.m_completedEpisodes = value;
		}
	}

	[Member(54)]
	[BsonElement("chest_key_num")]
	public int ChestKeyNumber
	{
		get
		{
			return this.m_chestKeyNumber;
		}
		set
		{
			this.m_chestKeyNumber = value;
		}
	}

	[BsonElement("zone_rewards")]
	[Member(55)]
	public List<ZoneReward> ZoneRewards
	{
		get
		{
			return this.m_zoneRewards;
		}
		set
		{
			this.m_zoneRewards = value;
		}
	}

	[BsonElement("missiondialog")]
	[Member(56)]
	public List<int> MissionIdToShowDialog
	{
		get
		{
			return this.m_missionIdToShowDialog;
		}
		set
		{
			this.m_missionIdToShowDialog = value;
		}
	}

	[BsonElement("uniqueUnits")]
	[Member(57)]
	public List<int> UniqueUnits
	{
		get
		{
			return this.m_uniqueUnits;
		}
		set
		{
			this.m_uniqueUnits = value;
		}
	}

	[Member(58)]
	[BsonElement("mbox")]
	public Mailbox MailBox
	{
		get
		{
			return this.m_mBox;
		}
		set
		{
			this.m_mBox = value;
		}
	}

	[Member(59)]
	[BsonElement("offers")]
	public List<OfferState> OfferStateList
	{
		get
		{
			return this.m_offerStateList;
		}
		set
		{
			this.m_offerStateList = value;
		}
	}

	[Member(60)]
	[BsonElement("aa_lo")]
	public int AALastOfferId
	{
		get
		{
			return this.m_aa_lastOfferId;
		}
		set
		{
			this.m_aa_lastOfferId = value;
		}
	}

	[Member(61)]
	[BsonElement("purchase_num")]
	public int PurchaseNumber
	{
		get
		{
			return this.m_purchaseNumber;
		}
		set
		{
			this.m_purchaseNumber = value;
		}
	}

	[Member(62)]
	[BsonElement("current_event")]
	public int currentEventId
	{
		get
		{
			return this.m_currentEventId;
		}
		set
		{
			this.m_currentEventId = value;
		}
	}

	[Member(63)]
	[BsonElement("completed_events")]
	public List<int> completedEvents
	{
		get
		{
			return this.m_completedEvents;
		}
		set
		{
			this.m_completedEvents = value;
		}
	}

	[Member(64)]
	[BsonElement("gst_flg")]
	public bool GuestFlag
	{
		get
		{
			return this.m_guest_name;
		}
		set
		{
			this.m_guest_name = value;
		}
	}

	[Member(65)]
	[BsonElement("crystals")]
	public int Crystals
	{
		get
		{
			return Integrity.decode(this.m_crystals);
		}
		set
		{
			this.m_crystals = Integrity.encode(value);
		}
	}

	[Member(66)]
	[BsonElement("tutorial_completed")]
	public bool TutorialCompleted
	{
		get
		{
			return this.m_tutorialCompleted;
		}
		set
		{
			this.m_tutorialCompleted = value;
		}
	}

	[Member(67)]
	[BsonElement("ether_wind")]
	public int EtherWind
	{
		get
		{
			return Integrity.decode(this.m_etherWind);
		}
		set
		{
			this.m_etherWind = Integrity.encode(value);
		}
	}

	[BsonElement("ether_wind_cd")]
	[Member(68)]
	public int EtherWindCooldownTimeLeft
	{
		get
		{
			return this.m_etherWindCooldownTimeLeft;
		}
		set
		{
			this.m_etherWindCooldownTimeLeft = value;
		}
	}

	[Member(69)]
	[BsonElement("daily_rewards")]
	public List<int> dailyRewards
	{
		get
		{
			return this.m_dailyRewards;
		}
		set
		{
			this.m_dailyRewards = value;
		}
	}

	[Member(70)]
	[BsonElement("lastDaily")]
	public int lastDaily
	{
		get
		{
			return this.m_lastDaily;
		}
		set
		{
			this.m_lastDaily = value;
		}
	}

	[BsonElement("rate_us_state")]
	[Member(71)]
	public RateUsState RateUsState
	{
		get
		{
			return this.rate_us_state;
		}
		set
		{
			this.rate_us_state = value;
		}
	}

	/// <summary>
	/// Encoded like Gold; the constructor stores Integrity.encode(-1) here, replacing the raw -1 of
	/// the field initialiser.
	/// </summary>
	[BsonElement("chest_num")]
	[Member(72)]
	public int ChestNumber
	{
		get
		{
			return Integrity.decode(this.m_chestNumber);
		}
		set
		{
			this.m_chestNumber = Integrity.encode(value);
		}
	}

	[Member(73)]
	[BsonElement("total_purchase")]
	public int totalPurchases
	{
		get
		{
			return this.m_totalPurchases;
		}
		set
		{
			this.m_totalPurchases = value;
		}
	}

	[BsonElement("total_spending")]
	[Member(74)]
	public int totalSpending
	{
		get
		{
			return this.m_totalSpending;
		}
		set
		{
			this.m_totalSpending = value;
		}
	}

	[Member(75)]
	[BsonElement("first_purchase_ts")]
	public int firstPurchaseTs
	{
		get
		{
			return this.m_firstPurchaseTs;
		}
		set
		{
			this.m_firstPurchaseTs = value;
		}
	}

	[Member(76)]
	[BsonElement("last_purchase_ts")]
	public int lastPurchaseTs
	{
		get
		{
			return this.m_lastPurchaseTs;
		}
		set
		{
			this.m_lastPurchaseTs = value;
		}
	}

	[BsonElement("crystals_today")]
	[Member(77)]
	public int crystalsToday
	{
		get
		{
			return Integrity.decode(this.m_crystalsToday);
		}
		set
		{
			this.m_crystalsToday = Integrity.encode(value);
		}
	}

	[BsonElement("last_day")]
	[Member(78)]
	public int lastDayCrystals
	{
		get
		{
			return this.m_lastDayCrystals;
		}
		set
		{
			this.m_lastDayCrystals = value;
		}
	}

	[Member(79)]
	[BsonElement("ether_wind_today")]
	public int etherWindToday
	{
		get
		{
			return Integrity.decode(this.m_etherWindToday);
		}
		set
		{
			this.m_etherWindToday = Integrity.encode(value);
		}
	}

	[Member(80)]
	[BsonElement("atd_fb_rew")]
	public List<int> acceptedFbInviteRewards
	{
		get
		{
			return this.m_acceptedFbInviteRewards;
		}
		set
		{
			this.m_acceptedFbInviteRewards = value;
		}
	}

	[Member(82)]
	[BsonElement("lst_vd_s_rev")]
	public int lastViewedStoreLayoutRevision
	{
		get
		{
			return this.m_lastViewedStoreRevision;
		}
		set
		{
			this.m_lastViewedStoreRevision = value;
		}
	}

	[Member(83)]
	[BsonElement("lst_dwnd_rev")]
	public int lastDownloadedStoreRevision
	{
		get
		{
			return this.m_lastDownloadedRevision;
		}
		set
		{
			this.m_lastDownloadedRevision = value;
		}
	}

	[BsonElement("all_days_crystals")]
	[Member(84)]
	public int allDaysCrystals
	{
		get
		{
			return Integrity.decode(this.m_allDaysCrystals);
		}
		set
		{
			this.m_allDaysCrystals = Integrity.encode(value);
		}
	}

	[Member(85)]
	[BsonElement("last_save_online")]
	public int lastSaveOnlineTime
	{
		get
		{
			return this.m_lastSaveOnlineTime;
		}
		set
		{
			this.m_lastSaveOnlineTime = value;
		}
	}

	[BsonElement("d_port_show_msg")]
	[Member(86)]
	public bool defenderPortalShowMessage
	{
		get
		{
			return this.m_defenderPortalShowMessage;
		}
		set
		{
			this.m_defenderPortalShowMessage = value;
		}
	}

	[Member(87)]
	[BsonElement("ts")]
	public long Ts
	{
		get
		{
			return this.m_ts;
		}
		set
		{
			this.m_ts = value;
		}
	}

	[Member(88)]
	[BsonElement("last_boss_defeated")]
	public MessageState LastBossDefeated
	{
		get
		{
			return this.m_lastBossDefeated;
		}
		set
		{
			this.m_lastBossDefeated = value;
		}
	}

	[BsonElement("jokers")]
	[Member(89)]
	public int Jokers
	{
		get
		{
			return Integrity.decode(this.m_joker);
		}
		set
		{
			this.m_joker = Integrity.encode(value);
		}
	}

	[Member(90)]
	[BsonElement("iap_violation")]
	public bool IAPViolation
	{
		get
		{
			return this.m_IAPVioaltion;
		}
		set
		{
			this.m_IAPVioaltion = value;
		}
	}

	[BsonElement("mig_local")]
	[Member(91)]
	public bool migrateGoodsLocal
	{
		get
		{
			return this.m_migrateGoodsLocal;
		}
		set
		{
			this.m_migrateGoodsLocal = value;
		}
	}

	[Member(92)]
	[BsonElement("loot_counters")]
	public List<LootCounterNew> lootCounters
	{
		get
		{
			return this.m_lootCounters;
		}
		set
		{
			this.m_lootCounters = value;
		}
	}

	[Member(93)]
	[BsonElement("hint_index")]
	public int maxMissionHintIndex
	{
		get
		{
			return this.m_maxMissionHintIndex;
		}
		set
		{
			this.m_maxMissionHintIndex = value;
		}
	}

	[BsonElement("goods_to_proc")]
	[Member(94)]
	public List<GoodsIdToProcess> goodsToProcess
	{
		get
		{
			return this.m_goodsToProcess;
		}
		set
		{
			this.m_goodsToProcess = value;
		}
	}

	/// <summary>
	/// Member id 95 is the one AfterSetValue watches to detect that a stored tutorial version was
	/// read.
	/// </summary>
	[Member(95)]
	[BsonElement("tutorial_version")]
	public int TutorialVersion
	{
		get
		{
			return this.m_tutorialVersion;
		}
		set
		{
			this.m_tutorialVersion = value;
		}
	}

	[Member(96)]
	[BsonElement("reported_missions")]
	public List<int> ReportedMissions
	{
		get
		{
			return this.m_reportedMissions;
		}
		set
		{
			this.m_reportedMissions = value;
		}
	}

	[Member(97)]
	[BsonElement("claimed_quests")]
	public List<string> ClaimedQuests
	{
		get
		{
			return this.m_claimedQuests;
		}
		set
		{
			this.m_claimedQuests = value;
		}
	}

	[Member(98)]
	[BsonElement("last_arena_pickNum")]
	public int LastArenaPickNum
	{
		get
		{
			return this.m_lastArenaPickNum;
		}
		set
		{
			this.m_lastArenaPickNum = value;
		}
	}

	/// <summary>
	/// BsonIgnore keeps this list out of the BSON document, while Member(99) still gives it an id
	/// for the other serializer.
	/// </summary>
	[BsonIgnore]
	[Member(99)]
	public List<uint> PvpMatchmakingHistory
	{
		get
		{
			return this.m_pvpMatchmakingHistory;
		}
		set
		{
			this.m_pvpMatchmakingHistory = value;
		}
	}

	[BsonElement("auto_battle_enabled")]
	[Member(100)]
	public bool AutoBattleEnabled
	{
		get
		{
			return this.m_autoBattleEnabled;
		}
		set
		{
			this.m_autoBattleEnabled = value;
		}
	}

	/// <summary>
	/// Member id 101 is the one AfterSetValue watches; when the stored data lacks it,
	/// AfterDeserialize may set it to true.
	/// </summary>
	[Member(101)]
	[BsonElement("arena_tutorial_completed")]
	public bool ArenaTutorialCompleted
	{
		get
		{
			return this.m_arenaTutorialCompleted;
		}
		set
		{
			this.m_arenaTutorialCompleted = value;
		}
	}

	[Member(102)]
	[BsonElement("approveStatus")]
	public bool ApproveStatus
	{
		get
		{
			return this.m_approveStatus;
		}
		set
		{
			this.m_approveStatus = value;
		}
	}

	[Member(103)]
	[BsonElement("lastMessServerTime")]
	public int LastMessServerTime
	{
		get
		{
			return this.m_lastMessServerTime;
		}
		set
		{
			this.m_lastMessServerTime = value;
		}
	}

	[Member(104)]
	[BsonElement("lastPvpArenaReward")]
	public PvPArenaRewardMessage LastPvpArenaReward
	{
		get
		{
			return this.m_lastPvpArenaReward;
		}
		set
		{
			this.m_lastPvpArenaReward = value;
		}
	}

	[BsonElement("userDefinedName")]
	[Member(105)]
	public string UserDefinedName
	{
		get
		{
			return this.m_userDefinedName;
		}
		set
		{
			this.m_userDefinedName = value;
		}
	}

	[Member(106)]
	[BsonElement("lastNotif")]
	public int LastNotificationRevision
	{
		get
		{
			return this.m_lastNotificationRevision;
		}
		set
		{
			this.m_lastNotificationRevision = value;
		}
	}

	[BsonElement("lastMisId")]
	[Member(107)]
	public int lastMissionId
	{
		get
		{
			return this.m_lastMissionId;
		}
		set
		{
			this.m_lastMissionId = value;
		}
	}

	[Member(108)]
	[BsonElement("shop_tutorial_completed")]
	public bool ShopTutorialCompleted
	{
		get
		{
			return this.m_shopTutorialCompleted;
		}
		set
		{
			this.m_shopTutorialCompleted = value;
		}
	}

	/// <summary>
	/// Has no Member id and is ignored by BSON, so it lives only in memory for the current session.
	/// </summary>
	[BsonIgnore]
	public int ThisSessionLoginServerTime
	{
		get
		{
			return this.m_thisSessionLoginTime;
		}
		set
		{
			this.m_thisSessionLoginTime = value;
		}
	}

	[Member(110)]
	[BsonElement("first_login_time")]
	public DateTime FirstLoginTime
	{
		get
		{
			return this.m_firstLoginTime;
		}
		set
		{
			this.m_firstLoginTime = value;
		}
	}

	[Member(111)]
	[BsonElement("last_session_duration")]
	public float LastSessionDuration
	{
		get
		{
			return this.m_lastSessionDuration;
		}
		set
		{
			this.m_lastSessionDuration = value;
		}
	}

	/// <summary>
	/// Keyed by an int page id with an int counter as the value.
	/// </summary>
	[Member(112)]
	[BsonElement("wn_pg_counters")]
	public Dictionary<int, int> whatsNewPageCounters
	{
		get
		{
			return this.m_whatsNewPageCounters;
		}
		set
		{
			this.m_whatsNewPageCounters = value;
		}
	}

	[Member(113)]
	[BsonElement("lastPurchaseId")]
	public int lastPurchaseId
	{
		get
		{
			return this.m_lastPurchaseId;
		}
		set
		{
			this.m_lastPurchaseId = value;
		}
	}

	[BsonElement("storeStates")]
	[Member(114)]
	public List<StoreItemState> storeItemsState
	{
		get
		{
			return this.m_storeItemStates;
		}
		set
		{
			this.m_storeItemStates = value;
		}
	}

	[Member(115)]
	[BsonElement("tutOffer")]
	public bool offerTutorialWasShown
	{
		get
		{
			return this.m_offerTutorialWasShown;
		}
		set
		{
			this.m_offerTutorialWasShown = value;
		}
	}

	public LastMissionStatus lastMissionStatus
	{
		get
		{
			return this.m_lastMissionStatus;
		}
		set
		{
			this.m_lastMissionStatus = value;
		}
	}

    /// <summary>
    /// Creates the shared logger before any instance method can call _log.
    /// </summary>
    static UserStats() {
        _log = Common.Logger.Logger.get(typeof(UserStats), false);
    }

	/// <summary>
	/// Every currency goes through its property setter, so each field holds an encoded value rather
	/// than the raw field default; ether, friend points, crystals and ether wind start from the
	/// common game parameters, while gold, lives, jokers and the daily counters start at zero.
	/// </summary>
	public UserStats()
	{
		Gold = 0;
		Ether = (GameParamStorage.mgCommonParam.strEther);
		FriendPoints = (GameParamStorage.mgCommonParam.strFriendPoints);
		Crystals = (GameParamStorage.mgCommonParam.strCrystals);
		EtherWind = (GameParamStorage.mgCommonParam.strEtherWind);
		// Takes the current tutorial version as the default for new profiles; AfterDeserialize may
		// overwrite it for loaded ones.
		TutorialVersion = (GameTutorial.GetTutorialVersion());
		crystalsToday = 0;
		allDaysCrystals = 0;
		etherWindToday = 0;
		ChestNumber = -1;
		ChestKeyNumber = -1;
		Lives = 0;
		Jokers = 0;
	}

	public void BeforeDeserialize(object instance)
	{
	}

	/// <summary>
	/// Runs after a loaded instance is filled. If member 95 was never read, TutorialVersion is
	/// forced to 0 so older saved data is not taken as already being on the current version. The
	/// arena flag is set to true only when it was absent from stored data and either the arena
	/// tutorial mission is already in CompletedMissions or that mission does not exist in game
	/// data.
	/// </summary>
	public void AfterDeserialize(object instance)
	{
		UserStats uStats = instance as UserStats;
		if (uStats != null)
		{
			if (!uStats.TutorialVerison_Deserialized)
			{
				uStats.TutorialVersion = 0;
			}
			// True when the arena tutorial mission was completed, or when GameMission.Exist
			// reports that id does not exist; in either case the tutorial cannot or need not be
			// played.
			bool flag = (uStats.CompletedMissions.Contains(GameParamStorage.mgCommonParam.ArenaTutorialMissionId) ? true : !GameMission.Exist(GameParamStorage.mgCommonParam.ArenaTutorialMissionId));
			if (!uStats.ArenaTutorialCompleted_Deserialized && flag)
			{
				uStats.ArenaTutorialCompleted = true;
			}
		}
	}

	public void BeforeSetValue(object instance, ushort memberId, bool validMemberId)
	{
	}

	/// <summary>
	/// Records which of the two watched members were actually present in the stored data; only ids
	/// 95 and 101 are tracked, and only when validMemberId is true.
	/// </summary>
	public void AfterSetValue(object instance, ushort memberId, bool validMemberId)
	{
		UserStats uStats = instance as UserStats;
		if (uStats != null && validMemberId && memberId == 95)
		{
			uStats.TutorialVerison_Deserialized = true;
		}
		if (uStats != null && validMemberId && memberId == 101)
		{
			uStats.ArenaTutorialCompleted_Deserialized = true;
		}
	}

	/// <summary>
	/// Session-only counter with no serialization attributes; GetResource returns this, not Blocks,
	/// for UserResource.BLOCKS.
	/// </summary>
	public int BlockCountSession { get; set; }

	public void Init()
	{
		UserData.SetStatsEventHandlers();
	}

    /// <summary>
    /// Delegates to BlockPlaceCost, so the answer depends on the current mission's block cost at
    /// the moment of the call.
    /// </summary>
    public bool CanPlaceBlock
    {
        get {
            return this.BlockPlaceCost.hasEnough();
        }
    }

    /// <summary>
    /// Builds a fresh receipt on each read: gold equal to the current mission's blockCost, or an
    /// empty receipt when UserData.CurrentMission is null.
    /// </summary>
    public EtherWorldEconomicsManager.Receipt BlockPlaceCost
    {
        get {
            EtherWorldEconomicsManager.Receipt receipt = new EtherWorldEconomicsManager.Receipt();
            if(UserData.CurrentMission != null)
            {
                // blockCost is cast to uint; a mission cost of 25 adds 25 gold to the receipt.
                receipt.add(UserResource.GOLD, (uint)UserData.CurrentMission.blockCost);
            }
            return receipt;
        }
    }

    /// <summary>
    /// One joker per block when a mission is active, otherwise an empty receipt.
    /// </summary>
    public EtherWorldEconomicsManager.Receipt BlockJokerCost
    {
        get {
            EtherWorldEconomicsManager.Receipt receipt = new EtherWorldEconomicsManager.Receipt();
            if(UserData.CurrentMission != null)
            {
                receipt.add(UserResource.JOKER, 1u);
            }
            return receipt;
        }
    }

    /// <summary>
    /// Same shape as BlockPlaceCost but priced with the mission's blockRepickCost.
    /// </summary>
    public EtherWorldEconomicsManager.Receipt BlockRepickCost
    {
        get {
            EtherWorldEconomicsManager.Receipt receipt = new EtherWorldEconomicsManager.Receipt();
            if(UserData.CurrentMission != null)
            {
                receipt.add(UserResource.GOLD, (uint)UserData.CurrentMission.blockRepickCost);
            }
            return receipt;
        }
    }

    /// <summary>
    /// Looks up the info entry for CurrentMissionId without creating one, returning 0 when the
    /// mission has never been recorded; unlike GetCurrentMissionInfo, it does not add to the list.
    /// </summary>
    public int CurrentMissionReplayCount
    {
        get {
            int index = CompletedMissionsInfo.FindIndex((CompletedMissionInfo info) => info.Id == CurrentMissionId);
            return index < 0 ? 0 : CompletedMissionsInfo[index].ReplayCount;
        }
    }

    /// <summary>
    /// Becomes true once the mission whose id is etherWindUnlockMissionId is in the completed list.
    /// </summary>
    public bool EtherWindEnabled
    {
        get
        {
            return m_completedMissions.Contains(GameParamStorage.mgCommonParam.etherWindUnlockMissionId);
        }
    }

    /// <summary>
    /// Call once per finished run while CurrentMissionId still names the mission played. quit false
    /// with completed false still counts as a finished attempt; completed true also records
    /// progress. Example: a first-time win of mission 12 in a normal episode whose nextMainMission
    /// is 13 in another episode adds 12 to CompletedMissions, sets MaxUnlockedMainMissionId to 13,
    /// dispatches the unlock and episode-complete events, and selects episode 13's episode.
    /// </summary>
    public void OnLocationComplete(bool quit, bool completed)
    {
        LocationsDone++;
        // GetCurrentMissionInfo creates the entry if missing, so the first play of a mission adds
        // a record with PlayCount 1.
        GetCurrentMissionInfo().PlayCount++;
        if (!quit)
        {
            LocationsCompleted++;
            // ReplayCount rises for every run not quit, whether or not completed is true.
            GetCurrentMissionInfo().ReplayCount++;
            if (completed)
            {
                // The current event id is added whatever its value, including -1, and at most
                // once.
                if(completedEvents.Contains(currentEventId) == false)
                {
                    completedEvents.Add(currentEventId);
                }

                // Refreshes the rate-us mission check against its minimum mission id after each
                // completed run, if a rate-us state exists.
                if (UserData.Stats.RateUsState != null)
                    UserData.Stats.RateUsState.missionCheck = OffersLogic.checkMissionMoreEq(UserData.Stats.RateUsState.minMissionId);
                GameMission currentMission = GameMission.Get(CurrentMissionId);

                // Only one completion event is sent: the event variant when an event id is set,
                // otherwise the mission variant.
                if (currentEventId != -1)
                {
                    GameCore.Session.globalEventSystem.dispatch(new EventCompliteEventData(currentMission), true);
                }
                else
                {
                    GameCore.Session.globalEventSystem.dispatch(new MissionCompliteEventData(currentMission), true);
                }

                // Everything inside runs only the first time a mission is completed; replays skip
                // unlocking, dialog queuing and episode bookkeeping.
                if (!CompletedMissions.Contains(CurrentMissionId))
                {
                    CompletedMissions.Add(CurrentMissionId);
                    TutorialStage = 0;
                    // Checked after the current mission was added, so finishing the last mission
                    // of an episode makes IsEpisodeCompleted true here.
                    if (IsEpisodeCompleted(currentMission._episodeId) && !CompletedEpisodes.Contains(currentMission._episodeId))
                    {
                        CompletedEpisodes.Add(currentMission._episodeId);
                    }
                    if (currentMission.episode.type == GameEpisode.Type.Normal)
                    {
                        // Queues a dialog for each following mission in the same episode; the list
                        // is appended to without a duplicate check.
                        foreach (GameMission gmMission in currentMission.nextMissionsInEpisode)
                        {
                            MissionIdToShowDialog.Add(gmMission.Id);
                        }
                        GameMission nextMainMission = currentMission.nextMainMission;
                        if (nextMainMission != null)
                        {
                            MaxUnlockedMainMissionId = nextMainMission.Id;
                            Debug.Log("[GameEvents]Dispatching MissionUnlockedEventData");
                            // Resets the hint progress so hints start over for the newly unlocked
                            // mission.
                            maxMissionHintIndex = 0;
                            GameCore.Session.globalEventSystem.dispatch(new MissionUnlockedEventData(nextMainMission), true);
                            // A next main mission in a different episode means this run finished
                            // the current episode, so the episode event is sent and the selection
                            // moves to the new episode with its dialog flag cleared.
                            if (currentMission._episodeId != nextMainMission._episodeId)
                            {
                                GameEpisode givenEpisode = GameEpisode.Get(currentMission._episodeId);
                                Debug.Log("Episode complete dispatch");
                                GameCore.Session.globalEventSystem.dispatch(new EpisodeCompliteEventData(givenEpisode), false);
                                SelectedEpisodeId = nextMainMission._episodeId;
                                LastEpisodeDialogShown = false;
                            }
                        }
                    }
                }
                // Runs on every completed run, including replays, setting the map ambient sound
                // from the furthest unlocked main mission when it exists.
                GameMission maxMission = GameMission.Get(MaxUnlockedMainMissionId);
                if (maxMission != null)
                {
                    LocalData.Instance.MissionMapAmbientSoundType = maxMission.setting;
                }
            }
        }
        // These resets come last because GetCurrentMissionInfo and the event dispatches above read
        // CurrentMissionId and currentEventId; moving them earlier would record progress under -1.
        currentEventId = -1;
        CurrentMissionId = -1;
        ZoneRewards.Clear();
    }

    /// <summary>
    /// Returns the info entry for CurrentMissionId, appending a new zeroed entry when none exists,
    /// so callers can increment counters directly.
    /// </summary>
    private CompletedMissionInfo GetCurrentMissionInfo()
    {
        int index = CompletedMissionsInfo.FindIndex((CompletedMissionInfo info) => info.Id == CurrentMissionId);
        CompletedMissionInfo missionInfo = null;
        if (index < 0)
        {
            missionInfo = new CompletedMissionInfo {
                Id = CurrentMissionId
            };
            CompletedMissionsInfo.Add(missionInfo);
        }
        else
        {
            missionInfo = CompletedMissionsInfo[index];
        }
        return missionInfo;
    }

	/// <summary>
	/// Called by IncrResource with the positive amount added and by DecrResource with the negative
	/// amount actually removed; SetResource and ResetResourceToDefault do not call it.
	/// </summary>
	[JsonIgnore]
    public Action<UserResource, int> OnResourceChange
	{
		get;
        set;
	}

	[JsonIgnore]
    public Action<int> OnLocationExtended
	{
		get;
        set;
	}

	[JsonIgnore]
    public Action OnBlockPlaced
	{
		get;
        set;
	}

	/// <summary>
	/// Setting a name also marks the profile as no longer a guest.
	/// </summary>
	public void SetPlayerName(string name)
	{
		PlayerName = name;
		GuestFlag = false;
	}

	public void SetPlayerAvatar(string avatar)
	{
		Avatar = avatar;
	}

	/// <summary>
	/// Copies the current stats' name to the social manager, where SetPlayerNameForSure can read it
	/// back.
	/// </summary>
	public void StashPlayerName()
	{
		GameCore.Session.SocialManager.RegisteredName = UserData.Stats.PlayerName;
	}

	/// <summary>
	/// Leaves a non-empty name alone; otherwise falls back to the stashed registered name, and only
	/// when that is also empty generates a new one.
	/// </summary>
	public void SetPlayerNameForSure()
	{
		if (string.IsNullOrEmpty(PlayerName))
		{
			if (string.IsNullOrEmpty(GameCore.Session.SocialManager.RegisteredName))
			{
				PlayerName = SocialNetworkUserData.GenerateName();
			}
			else
			{
				PlayerName = GameCore.Session.SocialManager.RegisteredName;
			}
		}
	}

	/// <summary>
	/// Adds each unit id at most once.
	/// </summary>
	public void OnUnitDiscover(int id)
	{
		if (!DiscoveredUnits.Contains(id))
		{
			DiscoveredUnits.Add(id);
		}
	}

	/// <summary>
	/// Ignores zero and negative amounts without calling OnResourceChange. An unsupported resource
	/// is logged and returns before the callback, so listeners only hear about changes that were
	/// applied.
	/// </summary>
	public void IncrResource(UserResource resource, int value)
	{
		if (value <= 0)
		{
			return;
		}
		switch (resource)
		{
			case UserResource.GOLD:
				Gold += value;
				break;
			case UserResource.BLOCKS:
				Blocks += value;
				break;
			case UserResource.ETHER:
				Ether += value;
				break;
			case UserResource.LIVES:
				Lives += value;
				break;
			case UserResource.FRIENDS_POINTS:
				FriendPoints += value;
				break;
			case UserResource.CRYSTALS:
				Crystals += value;
				break;
			case UserResource.ETHER_WIND:
				EtherWind += value;
				break;
			case UserResource.JOKER:
				Jokers += value;
				break;
			default:
				_log.Warn("Case for {0} not implemented", new object[] { resource });
				return;
		}
		if (OnResourceChange != null)
		{
			OnResourceChange(resource, value);
		}
	}

	/// <summary>
	/// Finds the first counter matching both booster type and id, or null when there is none.
	/// </summary>
	public LootCounterNew GetCounter(int id, int boosterId, BoosterType type)
	{
		return lootCounters.FirstOrDefault((LootCounterNew x) => x.boosterType == type && x.id == id);
	}

	/// <summary>
	/// Appends to the same persisted list that GetCounter searches.
	/// </summary>
	public void AddCounter(LootCounterNew counter)
	{
		lootCounters.Add(counter);
	}

	/// <summary>
	/// Throws for any resource not listed; FREE is listed and always reads as 0, and BLOCKS reads
	/// the session counter rather than the stored Blocks.
	/// </summary>
	public int GetResource(UserResource resource)
	{
		switch (resource)
		{
			case UserResource.ETHER:
				return Ether;
			case UserResource.BLOCKS:
				return BlockCountSession;
			case UserResource.FRIENDS_POINTS:
				return FriendPoints;
			case UserResource.GOLD:
				return Gold;
			case UserResource.LIVES:
				return Lives;
			case UserResource.CRYSTALS:
				return Crystals;
			case UserResource.ETHER_WIND:
				return EtherWind;
			case UserResource.FREE:
				return 0;
			case UserResource.JOKER:
				return Jokers;
			default:
				throw new Exception("Requesting unsupported resource!");
		}
	}

	/// <summary>
	/// Creates and stores a state entry on first request, so later calls with the same id return
	/// that same object.
	/// </summary>
	public StoreItemState GetOrCreateStoreItemState(int id)
	{
		StoreItemState itemState = storeItemsState.FirstOrDefault((StoreItemState x) => x.storeItemId == id);
		if (itemState == null)
		{
			itemState = new StoreItemState {
				storeItemId = id
			};
			storeItemsState.Add(itemState);
		}
		return itemState;
	}

	/// <summary>
	/// Clamps the amount to what the player holds, so the balance never goes below zero. Example:
	/// with 30 gold, a request for 50 removes 30, leaves 0, and reports -30 to OnResourceChange.
	/// Amounts of zero or less, and unsupported resources, return without firing the callback.
	/// </summary>
	public void DecrResource(UserResource resource, int value)
	{
		if (value <= 0)
		{
			return;
		}
		switch (resource)
		{
			case UserResource.GOLD:
			{
				if (value > Gold)
				{
					value = Gold;
				}
				Gold -= value;
				break;
			}
			case UserResource.BLOCKS:
			{
				if (value > Blocks)
				{
					value = Blocks;
				}
				Blocks -= value;
				break;
			}
			case UserResource.ETHER:
			{
				if (value > Ether)
				{
					value = Ether;
				}
				Ether -= value;
				break;
			}
			case UserResource.LIVES:
			{
				if (value > Lives)
				{
					value = Lives;
				}
				Lives -= value;
				break;
			}
			case UserResource.FRIENDS_POINTS:
			{
				if (value > FriendPoints)
				{
					value = FriendPoints;
				}
				FriendPoints -= value;
				break;
			}
			case UserResource.CRYSTALS:
			{
				if (value > Crystals)
				{
					value = Crystals;
				}
				Crystals -= value;
				break;
			}
			case UserResource.ETHER_WIND:
			{
				if (value > EtherWind)
				{
					value = EtherWind;
				}
				EtherWind -= value;
				break;
			}
			case UserResource.JOKER:
			{
				if (value > Jokers)
				{
					value = Jokers;
				}
				Jokers -= value;
				break;
			}
			default:
				_log.Warn("Case for {0} not implemented", new object[] { resource });
				return;
		}
		if (OnResourceChange != null)
		{
			OnResourceChange(resource, -value);
		}
	}

	/// <summary>
	/// Overwrites the balance directly, with negative values raised to 0; no change callback is
	/// fired.
	/// </summary>
	public void SetResource(UserResource resource, int value)
	{
		if (value < 0)
		{
			value = 0;
		}
		switch (resource)
		{
			case UserResource.GOLD:
				Gold = value;
				break;
			case UserResource.BLOCKS:
				Blocks = value;
				break;
			case UserResource.ETHER:
				Ether = value;
				break;
			case UserResource.LIVES:
				Lives = value;
				break;
			case UserResource.FRIENDS_POINTS:
				FriendPoints = value;
				break;
			case UserResource.CRYSTALS:
				Crystals = value;
				break;
			case UserResource.ETHER_WIND:
				EtherWind = value;
				break;
			case UserResource.JOKER:
				Jokers = value;
				break;
			default:
				_log.Warn("Case for {0} not implemented", new object[] { resource });
				return;
		}
	}

	public void RestoreResource(UserResource resource)
	{
		switch (resource)
		{
			default:
				_log.Warn("Case for {0} not implemented", new object[] { resource });
				break;
		}
	}

	/// <summary>
	/// Only the four resources with a configured start value are reset; any other resource falls
	/// through silently with no warning.
	/// </summary>
	public void ResetResourceToDefault(UserResource resource)
	{
		switch (resource)
		{
			case UserResource.ETHER:
				Ether = (GameParamStorage.mgCommonParam.strEther);
				break;
			case UserResource.FRIENDS_POINTS:
				FriendPoints = (GameParamStorage.mgCommonParam.strFriendPoints);
				break;
			case UserResource.CRYSTALS:
				Crystals = (GameParamStorage.mgCommonParam.strCrystals);
				break;
			case UserResource.ETHER_WIND:
				EtherWind = (GameParamStorage.mgCommonParam.strEtherWind);
                break;
        }
	}

	/// <summary>
	/// Compares the decoded balance with the requested amount; resources without a case, FREE among
	/// them, log a warning and return false.
	/// </summary>
	public bool IsResEnough(UserResource resource, int value)
	{
		switch (resource)
		{
			case UserResource.GOLD:
				return Gold >= value;
			case UserResource.BLOCKS:
				return Blocks >= value;
			case UserResource.ETHER:
				return Ether >= value;
			case UserResource.FRIENDS_POINTS:
				return FriendPoints >= value;
			case UserResource.LIVES:
				return Lives >= value;
			case UserResource.CRYSTALS:
				return Crystals >= value;
			case UserResource.ETHER_WIND:
				return EtherWind >= value;
			case UserResource.JOKER:
				return Jokers >= value;
		}
		_log.Warn("Case for {0} not implemented", new object[] { resource });
		return false;
	}

	/// <summary>
	/// Walks the episode from its first mission, following the first entry of nextMissionsInEpisode
	/// until a mission has none, and returns false at the first mission not yet completed. Example:
	/// a chain 5, 6, 7 with 5 and 6 completed returns false at 7. Missions reachable only through
	/// later entries of that list are not checked.
	/// </summary>
	public bool IsEpisodeCompleted(int episodeId)
	{
		for (GameMission gameMission = GameMission.Get(GameEpisode.Get(episodeId)._firstMissionId); gameMission != null; gameMission = (gameMission.nextMissionsInEpisode.Count <= 0 ? null : gameMission.nextMissionsInEpisode[0]))
		{
			if (!CompletedMissions.Contains(gameMission.Id))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Unknown boss ids are logged as errors; a boss whose unit does not exist or should not unlock
	/// is skipped without a log. An already unlocked unit is logged and not added again.
	/// UserData.CurrentMission must be set, since its episodeIndex is stored with the new unit.
	/// </summary>
	public void OnBossDefeated(int bossId)
	{
		if (!BossData.Exist(bossId))
		{
			_log.Error("Boss with id {0} not found", new object[] { bossId });
			return;
		}
		BossData data = BossData.Get(bossId);
		if (!UnitData.Exist(data.UnlockedUnit) || !data.ShouldUnlockUnit)
		{
			return;
		}
		if (m_unlockedUnits.Find((UnitUnlocked i) => i.UnitId == data.UnlockedUnit) != null)
		{
			_log.Info("Unit with id {0} is already unlocked", new object[] { data.UnlockedUnit });
		}
		else
		{
			m_unlockedUnits.Add(new UnitUnlocked(data.UnlockedUnit, UserData.CurrentMission.episodeIndex));
		}
	}

	/// <summary>
	/// True whenever the downloaded store revision differs from the last one viewed; for example
	/// downloaded 5 and viewed 4 gives true, and both still -1 gives false.
	/// </summary>
	public bool AnyNewGoods()
	{
		return (m_lastDownloadedRevision == m_lastViewedStoreRevision ? false : true);
	}

	/// <summary>
	/// Persisted record of one unlocked unit and the episode index at which it was unlocked.
	/// </summary>
	[BsonIgnoreExtraElements]
	public class UnitUnlocked
	{
		[BsonIgnore]
		public const string UNIT_ID = "unitid";

		[BsonIgnore]
		public const string EPISODEINDEX = "episodeindox";

		private int m_unitId;

		private int m_episodeIndex;

		/// <summary>
		/// The parameterless constructor used when loading starts both values at -1.
		/// </summary>
		public UnitUnlocked()
            : this(-1, -1)
		{
		}

		public UnitUnlocked(int unitId, int episodeIndex)
		{
			m_unitId = unitId;
			m_episodeIndex = episodeIndex;
		}

		[BsonElement("unitid")]
		[Member(1)]
		public int UnitId
		{
			get
			{
				return m_unitId;
			}
			set
			{
				m_unitId = value;
			}
		}

		[BsonElement("episodeindox")]
		[Member(2)]
		public int EpisodeIndex
		{
			get
			{
				return m_episodeIndex;
			}
			set
			{
				m_episodeIndex = value;
			}
		}
	}

	/// <summary>
	/// Per-mission counters: PlayCount counts every finished run and ReplayCount counts runs that
	/// were not quit, both kept by OnLocationComplete.
	/// </summary>
	[BsonIgnoreExtraElements]
	public class CompletedMissionInfo
	{
		[BsonIgnore]
		public const string MISSION_ID = "id";

		[BsonIgnore]
		public const string REPLAY_COUNT = "replayCount";

		[BsonIgnore]
		public const string PLAY_COUNT = "playCount";

		private int m_id;

		private int m_replayCount;

		private int m_playCount;

		public CompletedMissionInfo()
		{ }

		[Member(1)]
		[BsonElement("id")]
		public int Id
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
			}
		}

		[Member(2)]
		[BsonElement("replayCount")]
		public int ReplayCount
		{
			get
			{
				return m_replayCount;
			}
			set
			{
				m_replayCount = value;
			}
		}

		[Member(3)]
		[BsonElement("playCount")]
		public int PlayCount
		{
			get
			{
				return m_playCount;
			}
			set
			{
				m_playCount = value;
			}
		}
	}

	/// <summary>
	/// A reward for a zone whose integer values sit in Params at fixed positions set by the type:
	/// Unit holds unit id then level, Ether holds the amount, and UnitAndEther holds unit id,
	/// level, then ether. The constructors are private, so code outside the class creates instances
	/// only through the factory methods.
	/// </summary>
	[BsonIgnoreExtraElements]
	public class ZoneReward
	{
        public enum Type
		{
			Unit = 0,
			Ether = 1,
			UnitAndEther = 2
		}

		[BsonIgnore]
		public const string REWARD_TYPE = "reward_type";

		[BsonIgnore]
		public const string REWARD_PARAMS = "reward_params";

		[BsonIgnore]
		public const string REWARD_RARE = "reward_rare";

		private Type m_type;

		private bool m_rare;

		private List<int> m_params = new List<int>();

		/// <summary>
		/// Parameterless constructor for deserialization; it leaves the type at Unit, the enum's
		/// zero value, with empty Params.
		/// </summary>
		private ZoneReward()
		{ }

		private ZoneReward(Type type)
		{
			m_type = type;
		}

		[Member(1)]
		[BsonElement("reward_type")]
		public Type RewardType
		{
			get
			{
				return m_type;
			}
			set
			{
				m_type = value;
			}
		}

		[Member(2)]
		[BsonElement("reward_params")]
		public List<int> Params
		{
			get
			{
				return m_params;
			}
			set
			{
				m_params = value;
			}
		}

		[Member(3)]
		[BsonElement("reward_rare")]
		public bool Rare
		{
			get
			{
				return m_rare;
			}
			set
			{
				m_rare = value;
			}
		}

		/// <summary>
		/// Fills Params as id then level through a collection initializer, so GetUnit reads them
		/// back at positions 0 and 1.
		/// </summary>
		public static ZoneReward CreateUnit(int id, int level, bool rare)
		{
			ZoneReward zr = (new ZoneReward(Type.Unit) {
				m_params = {
					id,
					level
				}
			}) ;
			zr.m_rare = rare;
			return zr;
		}

		/// <summary>
		/// Negative amounts are stored as 0; CreateEther(-3) yields Params [0].
		/// </summary>
		public static ZoneReward CreateEther(int value)
		{
			ZoneReward zr = new ZoneReward(Type.Ether);
            if(value < 0)
            {
                value = 0;
            }
			zr.m_params.Add(value);
			return zr;
		}

		/// <summary>
		/// Stores unitId, unitLevel and ether in that order, so GetUnit reads positions 0 and 1 and
		/// GetEther reads position 2; CreateUnitAndReward(4, 2, false, 150) yields Params [4, 2,
		/// 150].
		/// </summary>
		public static ZoneReward CreateUnitAndReward(int unitId, int unitLevel, bool m_rare, int ether)
		{
			ZoneReward zr = new ZoneReward(Type.UnitAndEther);
			zr.m_params.Add(unitId);
			zr.m_params.Add(unitLevel);
			zr.m_params.Add(ether);
			zr.m_rare = m_rare;
			return zr;
		}

		/// <summary>
		/// Valid for Unit and UnitAndEther, which both keep the unit in the first two positions; an
		/// Ether reward throws ArgumentException.
		/// </summary>
		public UnitAndLevel GetUnit()
		{
			switch (m_type)
			{
				case Type.Unit:
				case Type.UnitAndEther:
				{
					return new UnitAndLevel(m_params[0], m_params[1]);
				}
			}
            throw new ArgumentException("Invalid ZoneReward Type: " + m_type);
		}

		/// <summary>
		/// Reads position 0 for Ether and position 2 for UnitAndEther; a Unit reward has no ether
		/// and throws ArgumentException.
		/// </summary>
		public int GetEther()
		{
			switch (m_type)
			{
				case Type.Ether:
				{
					return m_params[0];
				}
				case Type.UnitAndEther:
				{
					return m_params[2];
				}
			}
            throw new ArgumentException("Invalid ZoneReward Type: " + m_type);
		}
	}
}
