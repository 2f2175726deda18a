/*
 * Defines the stored data shapes for a hero record, image bundles with their categories, links and
 * file entries, and league rewards. Most properties carry a BsonElement name, a matching public
 * string constant and a numbered Member attribute. Constructors and field initializers give most
 * collection members empty instances and set numeric defaults, so a new object holds few nulls.
 * HeroDescription can also build an ArmyDescription from its id, player stats and current deck.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// Descibes description of hero stored in database
    /// </summary>
    [BsonIgnoreExtraElements]
    public class HeroDescription
    {
                /// <summary>
                /// Sequential codes from ATTR_LEVEL 0 and ATTR_EXP 1 up to ATTR_VERSIONID 8; each
                /// is the previous one plus one, so inserting a member shifts every later value.
                /// </summary>
                public enum AtomicAttributes
        {
            ATTR_LEVEL = 0x00,
            ATTR_EXP = ATTR_LEVEL + 1,
            ATTR_START_TIME = ATTR_EXP + 1,
            ATTR_END_TIME = ATTR_START_TIME + 1,
            ATTR_ONLINE_STATUS = ATTR_END_TIME + 1,
            ATTR_BATTLE_ID = ATTR_ONLINE_STATUS + 1,
            ATTR_LOGOFF_TIME = ATTR_BATTLE_ID +1,
            ATTR_AVATAR = ATTR_LOGOFF_TIME + 1,
            ATTR_VERSIONID = ATTR_AVATAR + 1
        }

        /// <summary>
        /// HERO_ID names the _id element that the BsonId on heroId maps to; the other constants
        /// likewise repeat the element name of the member that follows them.
        /// </summary>
        [BsonIgnore]
        public const string HERO_ID = "_id";
        private uint _heroId;

        /// <summary>
        /// Stored as a BSON double, which holds every UInt32 exactly; the constructor default
        /// 0xFFFFFFFF is stored as 4294967295. AllowOverflow lets the conversion proceed without an
        /// overflow error.
        /// </summary>
        [BsonRepresentation(MongoDB.Bson.BsonType.Double, AllowOverflow = true)]
        [BsonId]
        [Member(1)]
        public UInt32 heroId 
        {
            get { return _heroId; }
            set { _heroId = value; }
        }


        /// <summary>
        /// startTime and endTime are doubles, while later time fields such as lastLoginTime and
        /// banTime are ints.
        /// </summary>
        [BsonIgnore]
        public const string START_TIME = "startTime";
        private Double _startTime;

        [Member(4)]
        [BsonElement("startTime")]
        public Double startTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        [BsonIgnore]
        public const string END_TIME = "endTime";
        private Double _endTime;

        [Member(5)]
        [BsonElement("endTime")]
        public Double endTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        [BsonIgnore]
        public const string ONLINE = "online";
        private bool _isOnline;

        [Member(6)]
        [BsonElement("online")]
        public bool isOnline
        {
            get { return _isOnline; }
            set { _isOnline = value; }
        }

        [BsonIgnore]
        public const string EFFECTIVENESS = "effectiveness";

        /// <summary>
        /// The element is stored as effectiveness, matching EFFECTIVENESS, not under the property
        /// name effect.
        /// </summary>
        [Member(7)]
        [BsonElement("effectiveness")]
        public int effect
        {
            get;
            set;
        }

        [BsonIgnore]
        public const string INVASION_EFFECTIVENESS = "invasionEffectiveness";
        [Member(8)]
        [BsonElement("invasionEffectiveness")]
        public int invasionEffect
        {
            get;
            set;
        }

        [BsonIgnore]
        public const string CURR_DECK_IN_INVASION = "currDeckInInvasion";
        [Member(9)]
        [BsonElement("currDeckInInvasion")]
        public bool currDeckInInvasion;

        [BsonIgnore]
        public const string INVASION_ENABLED = "invasionEnabled";
        /// <summary>
        /// Starts as true for a new object, and a stored document without this element keeps that
        /// value when read.
        /// </summary>
        [Member(10)]
        [BsonElement("invasionEnabled")]
        public bool invasionEnabled = true;

        // защита от вторжения
        [BsonIgnore]
        public const string PROTECTED_FROM_INVASION_UNTIL = "protectedFromInvasionUntil";
        [Member(11)]
        [BsonElement("protectedFromInvasionUntil")]
        public int protectedFromInvasionUntil;

        [BsonIgnore]
        public const string VERSION_ID = "versionId";
        [Member(12)]
        [BsonElement("versionId")]
        public long versionId;


        [BsonIgnore]
        public const string IS_BOT = "isBot";
        /// <summary>
        /// Backed by _isBot, which starts as true, so a new HeroDescription counts as a bot until
        /// it is set otherwise.
        /// </summary>
        [Member(13)]
        [BsonElement("isBot")]
        public bool isBot 
        {
            get { return _isBot; }
            set { _isBot = value; }
        }

        private bool _isBot = true;

        [BsonIgnore]
        public const string UNIT_COLLECTION = "UnitCollection";
        /// <summary>
        /// unitCollection and userStats are created with the object, so they are non-null unless a
        /// caller or a stored null replaces them; getArmyDescription reads both.
        /// </summary>
        [Member(14)]
        [BsonElement("UnitCollection")]
        public UnitCollection unitCollection 
        {
            get { return _unitCollection; }
            set { _unitCollection = value; }
        }
        UnitCollection _unitCollection = new UnitCollection();

        [BsonIgnore]
        public const string USER_STATS = "userStats";
        [Member(15)]
        [BsonElement("userStats")]
        public UserStats userStats 
        {
            get { return _userStats; }
            set { _userStats = value; }
        }
        UserStats _userStats = new UserStats();

        [BsonIgnore]
        public const string MERGED_ID = "m_id";
        /// <summary>
        /// Uses the same double representation as heroId.
        /// </summary>
        [Member(16)]
        [BsonElement("m_id")]
        [BsonRepresentation(MongoDB.Bson.BsonType.Double, AllowOverflow = true)]
        public UInt32 mergedId 
        { 
            get;
            set;
        }

        [BsonIgnore]
        public const string MATCHMAKING_HISTORY = "mmList";
        private List<int> _MatchmakingHistory;
        /// <summary>
        /// Unlike the other collection members, _MatchmakingHistory has no initializer and stays
        /// null until it is set or read from a document that contains mmList.
        /// </summary>
        [Member(17)]
        [BsonElement("mmList")]
        public List<int> MatchmakingHistory 
        {
            get { return _MatchmakingHistory; }
            set { _MatchmakingHistory = value; }
        }

        [BsonIgnore]
        public const string PVP_ARENA_PICK_END_TIME = "pvp_arena_pick_end_time";
        private int _pvpArenaPickEndTime;
        [Member(18)]
        [BsonElement("pvp_arena_pick_end_time")]
        public int pvpArenaPickEndTime
        {
            get { return _pvpArenaPickEndTime; }
            set { _pvpArenaPickEndTime = value; }
        }


        [BsonIgnore]
        public const string PVP_ARENA_ENEMY_LIST = "pvp_arena_enemy_list";
        [Member(19)]
        [BsonElement("pvp_arena_enemy_list")]
        public PvPArenaEnemyList pvpArenaEnemyList
        {
            get { return _pvpArenaEnemyList; }
            set { _pvpArenaEnemyList = value; }
        }
        PvPArenaEnemyList _pvpArenaEnemyList = new PvPArenaEnemyList();
    
        [BsonIgnore]
        public const string LAST_LOGIN_TIME = "lastLoginTime";
        [Member(20)]
        [BsonElement("lastLoginTime")]
        public int lastLoginTime
        {
            get;
            set;
        }

        [BsonIgnore]
        public const string CURRENT_LOGIN_TIME = "currentLoginTime";
        [Member(21)]
        [BsonElement("currentLoginTime")]
        public int currentLoginTime
        {
            get;
            set;
        }

        [BsonIgnore]
        public const string BAN_TIME = "ban";
        [Member(22)]
        [BsonElement("ban")]
        public int banTime
        {
            get;
            set;
        }

        [BsonIgnore]
        public const string SUSPICIOUS_COMMIT = "susp_commit";
        [Member(23)]
        [BsonElement("susp_commit")]
        public string suspiciousCommit
        {
            get;
            set;
        }

        /// <summary>
        /// Not written to or read from the database, so its value lives only in memory.
        /// </summary>
        [BsonIgnore]
        public bool cheat_allTiers = false;

        /// <summary>
        /// Only heroId gets a value here; every other member keeps its field initializer or type
        /// default.
        /// </summary>
        public HeroDescription()
        {
            heroId = 0xFFFFFFFF;
        }

        /// <summary>
        /// Fills a new ArmyDescription with heroId, the player name and avatar from userStats, and
        /// each unit from unitCollection.GetDeck() in the order returned; neither userStats nor
        /// unitCollection is null-checked.
        /// </summary>
        public ArmyDescription getArmyDescription()
        {
            ArmyDescription army = new ArmyDescription();
            army.armyId = heroId;
            army.armyName = userStats.PlayerName;
            army.armyIcon = userStats.Avatar;
            foreach (UnitInstance unit in unitCollection.GetDeck())
            {
                army.deck.Add(unit);
            }
            return army;
        }
    }
}

namespace SharedTypes
{

    /// <summary>
    /// Has a settable AssemblyQualifiedName and implicit conversions to and from ObjectId; each
    /// conversion returns a new instance of the target type made with its parameterless
    /// constructor.
    /// </summary>
    public class ObjectIdSurrogate
    {
        public ObjectIdSurrogate() { }
        public string AssemblyQualifiedName { get; set; }

        public static implicit operator ObjectId(ObjectIdSurrogate value)
        {
            return new ObjectId();
        }

        public static implicit operator ObjectIdSurrogate(ObjectId value)
        {
            return new ObjectIdSurrogate();
        }
    }
}

namespace SharedTypes
{
    /// <summary>
    /// Data structure to pass from server to client on images request
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ImagesBundle : IVersioned
    {
        [BsonIgnore]
        public const string BUNDLE_ID = "_id";
        /// <summary>
        /// bundleId is the document _id named by BUNDLE_ID.
        /// </summary>
        private int m_bundleId;

        [BsonId]
        [Member(0)]
        public int bundleId
        {
            get { return m_bundleId; }
            set { m_bundleId = value; }
        }

        [BsonIgnore]
        public const string CATEGORIES = "categories";

        private List<ImagesCategory> m_categories;

        [Member(1)]
        [BsonElement("categories")]
        public List<ImagesCategory> categories
        {
            get { return m_categories; }
            set { m_categories = value; }
        }

        [BsonIgnore]
        public const string REVISION = "revision";

        /// <summary>
        /// Revision starts at 0 here, while GoogleRewards starts at -1.
        /// </summary>
        private int m_revision;

        [BsonElement("revision")]
        [Member(2)]
        public int Revision
        {
            get { return m_revision; }
            set { m_revision = value; }
        }

        [BsonIgnore]
        public const string TS = "ts";

        private long m_ts;

        [BsonElement("ts")]
        [Member(3)]
        public long Ts
        {
            get { return m_ts; }
            set { m_ts = value; }
        }

        /// <summary>
        /// Leaves categories empty rather than null and sets id, revision and timestamp to zero.
        /// </summary>
        public ImagesBundle()
        {
            categories = new List<ImagesCategory>();
            Revision = 0;
            Ts = 0;
            bundleId = 0;
        }

    }

    /// <summary>
    /// Images categories
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ImagesCategory
    {
        public const string NAME = "name";

        private string m_name;

        [BsonElement("name")]
        [Member(0)]
        public string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public const string LINKS = "links";

        private List<ImageLink> m_links;

        [BsonElement("links")]
        [Member(1)]
        public List<ImageLink> links
        {
            get { return m_links; }
            set { m_links = value; }
        }

        public ImagesCategory()
        {
            links = new List<ImageLink>();
        }
    }

    [BsonIgnoreExtraElements]
    public class ImageLink
    {
        /// <summary>
        /// Equal to the int default of m_priority, so a new ImageLink already has this priority.
        /// </summary>
        public const int DEFAULT_PRIORITY = 0;
        /// <summary>
        /// Name of the image for game
        /// </summary>
        [BsonIgnore]
        public const string ID = "id";

        private string m_id;
        /// <summary>
        /// Licensie - name of the image
        /// </summary>
        [BsonElement("id")]
        [Member(0)]
        public string id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        [BsonIgnore]
        public const string URLS = "urls";

        /// <summary>
        /// A string-to-string map, empty after construction.
        /// </summary>
        private Dictionary<string, string> m_urls;

        [BsonElement("urls")]
        [Member(1)]
        public Dictionary<string, string> urls
        {
            get { return m_urls; }
            set { m_urls = value; }
        }

        /// <summary>
        /// For future use - client will request high priority images if something cant be downloaded normal way
        /// </summary>
        [BsonIgnore]
        public const string PRIORITY = "priority";

        private int m_priority;

        [BsonElement("priority")]
        [Member(2)]
        public int priority
        {
            get { return m_priority; }
            set { m_priority = value; }
        }

        [BsonIgnore]
        public const string NAME = "name";

        private string m_name;

        [BsonElement("name")]
        [Member(3)]
        public string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        [BsonIgnore]
        public const string COMPRESSED = "compressed";

        private bool m_compressed;

        [BsonElement("compressed")]
        [Member(4)]
        public bool compressed
        {
            get { return m_compressed; }
            set { m_compressed = value; }
        }

        public ImageLink()
        {
            urls = new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Unlike the other image types it has no BsonIgnoreExtraElements attribute and no constructor,
    /// so its strings start null.
    /// </summary>
    public class ImageData
    {
        [BsonIgnore]
        public const string ID = "_id";

        private int m_id;

        [BsonElement("_id")]
        [Member(0)]
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        [BsonIgnore]
        public const string PRIORITY = "priority";

        private int m_priority;

        [BsonElement("priority")]
        [Member(1)]
        public int priority
        {
            get { return m_priority; }
            set { m_priority = value; }
        }

        [BsonIgnore]
        public const string FILENAME = "fileName";

        private string m_fileName;

        [BsonElement("fileName")]
        [Member(2)]
        public string fileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        [BsonIgnore]
        public const string DIRECTORY = "directory";

        private string m_directory;

        [BsonElement("directory")]
        [Member(3)]
        public string directory
        {
            get { return m_directory; }
            set { m_directory = value; }
        }

        /// <summary>
        /// Plain concatenation with no separator: directory "img/" with fileName "a.png" gives
        /// "img/a.png", but "img" gives "imga.png"; a null part joins as an empty string.
        /// </summary>
        [BsonIgnore]
        public string fullPath
        {
            get { return directory + fileName; }
        }
    }
}

namespace SharedTypes
{

    /// <summary>
    /// goodId is the document _id named by ID; the other constants name the count and link
    /// elements.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class LeagueReward
    {
        [BsonIgnore]
        public const string ID = "_id";
        [BsonIgnore]
        public const string COUNT = "count";
        [BsonIgnore]
        public const string IMAGE_LINK_ID = "imageLinkId";
        [BsonIgnore]
        public const string MEDAL_LINK_ID = "medalLinkId";
        [BsonIgnore]
        public const string BANNER_LINK_ID = "bannerLinkId";

        /// <summary>
        /// goodId starts at -1 and count at 0; the three link ids stay null until set.
        /// </summary>
        public LeagueReward()
        {
            goodId = -1;
            count = 0;
        }

        [BsonId]
        [Member(0)]
        public int goodId { get; set; }
        /// <summary>
        /// With no BsonElement name, count is stored under the property name, which the COUNT
        /// name "count" matches.
        /// </summary>
        [Member(1)]
        public int count { get; set; }

        private string m_imageLinkId;
        [Member(5)]
        [BsonElement("imageLinkId")]
        public string imageLinkId
        {
            get { return m_imageLinkId; }
            set { m_imageLinkId = value; }
        }
        private string m_medalLinkId;
        [Member(6)]
        [BsonElement("medalLinkId")]
        public string medalLinkId
        {
            get { return m_medalLinkId; }
            set { m_medalLinkId = value; }
        }
        private string m_bannerLinkId;
        [Member(7)]
        [BsonElement("bannerLinkId")]
        public string bannerLinkId
        {
            get { return m_bannerLinkId; }
            set { m_bannerLinkId = value; }
        }
}

}
