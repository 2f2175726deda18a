/*
 * Holds the game's tunable parameter groups in one ScriptableObject whose most recently enabled
 * instance becomes the static singleton. Each static accessor goes through Instance, which calls
 * DataLoader.Run(false) and then tryValidate before returning the singleton, so the first read
 * after OnEnable validates the whole parameter tree. Fields carry SerializeField for Unity's asset
 * and, for most groups, ProtoMember tags for the protobuf binary. The groups marked ProtoIgnore or
 * left untagged live only in the Unity asset. Episode ids are resolved into GameEpisode objects on
 * demand, and the chain of main missions is cached in a static list.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections.ObjectModel;
using System;

using ProtoBuf;
using Buff = System.Int32;

[System.Serializable]
[ProtoBuf.ProtoContract]
public class GameParamStorage : ScriptableObject
{
    //Constructor
    public GameParamStorage() {
    }

    //Singleton
    private static GameParamStorage _instance;
    /// <summary>
    /// Every read, including each static accessor below, repeats DataLoader.Run(false) and
    /// tryValidate; after the first full validation tryValidate returns at once.
    /// </summary>
    public static GameParamStorage Instance {
        get {
            DataLoader.Run(false);
            _instance.tryValidate();
            return _instance;
        }
    }

    /// <summary>
    /// Attribute carrying a display name for a parameter field; the name is set in the constructor
    /// and the setter is private.
    /// </summary>
    public class TextNameAttribute : System.Attribute {
        public TextNameAttribute(string name) {
            this.name = name;
        }
        public string name {
            get;
            private set;
        }
    }

    public static string BinarySavePath {
        get {
            return "../data/server/data/game_params.bin";
        }
    }

    /// <summary>
    /// Unity calls this when the asset is enabled. A second enabled asset replaces the singleton
    /// and logs a warning, and clearing _isValidated makes the next Instance read validate the new
    /// one.
    /// </summary>
    void OnEnable() {
		if (_instance!=null) {
			Debug.LogWarning("GameLogicParams already exist. Replace value.");
		}
        _instance = this;
        _isValidated = false;
    }

    /// <summary>
    /// Each accessor returns the object held by the singleton rather than a new one, so changes
    /// made through it are seen by every later caller.
    /// </summary>
    public static MgCommonParam mgCommonParam {
        get {
            return Instance._mgCommonParam;
        }
    }
    public static MgBlockGenParam mgBlockGenParam {
        get {
            return Instance._mgBlockGenParam;
        }
    }
    public static MgScoresParam mgScoresParam {
        get {
            return Instance._mgScoresParam;
        }
    }
    public static MgEncounterParam mgEncounterParam {
        get {
            return Instance._mgEncounterParam;
        }
    }
    public static MgEffectsParam mgEffectsParam {
        get {
            return Instance._mgEffectsParam;
        }
    }
    public static MgAutoBuild mgAutoBuild {
        get {
            return Instance._mgAutoBuild;
        }
    }
    public static MgMissionExtension mgMissionExt {
        get {
            return Instance._mgMissionExt;
        }
    }
    public static MgAutoBuildParam mgAutoBuildParam {
        get {
            return Instance._mgAutoBuildParam;
        }
    }
    public static EventParam eventParam {
        get {
            return Instance._eventParam;
        }
    }
    public static UnitMgBonusParam unitMgBonusParam {
        get {
            return Instance._unitMgBonusParam;
        }
    }
    public static UnitDeckParam unitDeckParam {
        get {
            return Instance._unitDeckParam;
        }
    }
    public static UnitSellingParam unitSellingParam {
        get {
            return Instance._unitSellingParam;
        }
    }
    public static UnitCapParam unitCapParam {
        get {
            return Instance._unitCapParam;
        }
    }
    public static UnitDropParam unitDropParam {
        get {
            return Instance._unitDropParam;
        }
    }
    public static UnitUpgradeParam unitUpgradeParam {
        get {
            return Instance._unitUpgradeParam;
        }
    }
    public static UnitFusionParam unitFusionParam {
        get {
            return Instance._unitFusionParam;
        }
    }
    public static UnitTagsParam unitTagsParam {
        get {
            return Instance._unitTagsParam;
        }
    }
    public static UnitEffectParam unitEffectParam {
        get {
            return Instance._unitEffectParam;
        }
    } 
    public static BattlePvPArenaParam btlPvPArenaParam {
        get {
            return Instance._btlPvPArenaParam;
        }
    }

    public static BattleRewardParam btlRewardParam {
        get {
            return Instance._btlRewardParam;
        }
    }
    public static BattleRatingParam btlRatingParam {
        get {
            return Instance._btlRatingParam;
        }
    }
    public static BattleResurrectionParam btlResurrectionParam {
        get {
            return Instance._btlResurrectionParam;
        }
    }
    public static BattleCaptureParam btlCaptureParam {
        get {
            return Instance._btlCaptureParam;
        }
    }
    public static BattleBotParam btlBotParam {
        get {
            return Instance._btlBotParam;
        }
    }
    public static BattleDraftParam btlDraftParam {
        get {
            return Instance._btlDraftParam;
        }
    }

    public static StoreParam storeParam {
        get {
            return Instance._storeParam;
        }
    }
   
    public static ExpressionParam expressionParam {
        get {
            return Instance._expressionParam;
        }
    }

    public static SocialParams socParams {
        get {
            return Instance._socialParams;
        }
    }

    public static AdditionalContentParam additionalContentParam{
        get{
            return Instance._additionalContentParam;
        }
    }

    /// <summary>
    /// The setter replaces the id list on the singleton; mainMissions keeps its cached result until
    /// clearMainMissionCache is called.
    /// </summary>
    static public List<int> gameEpisodeIds {
        get {
            return Instance._episodes;
        }
        set {
            Instance._episodes = value;
        }
    }

    /// <summary>
    /// Builds a new list on each read, keeping the id order and dropping ids for which
    /// GameEpisode.Exist is false. Example: ids 3, 9, 4 with no episode 9 give episodes 3 and 4.
    /// </summary>
    static public ReadOnlyCollection<GameEpisode> gameEpisodes {
        get {
            var retVal = new List<GameEpisode>();
            foreach (var epId in Instance._episodes) {
                if (GameEpisode.Exist(epId)) {
                    retVal.Add(GameEpisode.Get(epId));
                }
            }
            return retVal.AsReadOnly();
        }
    }
    /// <summary>
    /// Static cache shared by all instances; null means the next mainMissions read rebuilds it.
    /// </summary>
    [NonSerialized()]
    private static List<GameMission> _mainMissions;
    static public ReadOnlyCollection<GameMission> mainMissions {
        get {
            // Built on first read. For each episode it takes the first mission, then repeatedly
            // the first entry of nextMissionsInEpisode until a mission has none. Example: episode
            // A with A1 to A2 to A3 and episode B with B1 give A1, A2, A3, B1. Entries other than
            // index 0 are not followed.
            if (_mainMissions == null) {
                _mainMissions = new List<GameMission>();
                foreach (var ep in gameEpisodes) {
                    var mission = ep.firstMission;
                    _mainMissions.Add(mission);
                    while (mission.nextMissionsInEpisode.Count > 0) {
                        mission = mission.nextMissionsInEpisode[0];
                        _mainMissions.Add(mission);
                    }
                }
            }
            return _mainMissions.AsReadOnly();
        }
    }

    /// <summary>
    /// Instance method that clears the static cache, so the next mainMissions read rebuilds it from
    /// the current episode ids.
    /// </summary>
    public void clearMainMissionCache() {
        _mainMissions = null;
    }

    static public OpenGraphCustomIds openGraphCustomIds {
        get {
            return Instance._ogCustomIds;
        }
    }

    static public UiParam uiParam {
        get {
            return Instance._uiParam;
        }
    }

    static public UiParamRarityIcons uiParamRarityIcons
    {
        get
        {
            return Instance._uiParamRarityIcons;
        }
    }

    static public LabelSymbolsParam uiLabelSymbolsParam {
        get {
            return Instance._uiLabelSymbolsParam;
        }
    }

    static public BossIntroParam bossIntroParam
    {
        get
        {
            return Instance._bossIntroParam;
        }
    }

    static public BoosterParam boosterParam {
        get {
            return Instance._boosterParam;
        }
    }

    static public StoreTutorialParam storeTutorialParam {
        get {
            return Instance._storeTutorialParam;
        }
    }
    
    static public GoodsUnpackParams goodsUnpackParam
    {
        get
        {
            return Instance._goodsUnpackParams;
        }
    }

    static public NotificationParam notificationParam {
        get {
            return Instance._notificationParams;
        }
    }

    /// <summary>
    /// Collects the IGameParam objects one level below parent. Fields are read by reflection and
    /// limited to non-public instance fields, so public fields are not visited. A field whose type
    /// is assignable to IGameParam contributes its value. A field of any enumerable type
    /// contributes each element that is an IGameParam, so a List&lt;int&gt; such as _episodes
    /// yields nothing. A null value in either kind of field is logged and skipped.
    /// </summary>
    static IEnumerable<IGameParam> _getAllParamFields(object parent) {
        var retVal = new List<IGameParam>();
        var fields = parent.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        foreach (var fi in fields) {
            if (typeof(IGameParam).IsAssignableFrom(fi.FieldType)) {
                var newgp = (fi.GetValue(parent) as IGameParam);
                if (newgp == null) {
                    Debug.LogError("Can't retrieve a field");
                    continue;
                }
                retVal.Add(newgp);
            } else if (typeof(System.Collections.IEnumerable).IsAssignableFrom(fi.FieldType)) {
                var newgpenumerable = (fi.GetValue(parent) as System.Collections.IEnumerable);
                if (newgpenumerable == null) {
                    Debug.LogError("Can't retrieve a field");
                    continue;
                }
                foreach (var newgp in newgpenumerable) {
                    if (newgp is IGameParam && newgp != null) {
                        retVal.Add(newgp as IGameParam);
                    }
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Static flag, reset in OnEnable, that limits tryValidate to one full pass per enabled asset.
    /// </summary>
    static private bool _isValidated = false;
    /// <summary>
    /// Walks the parameter tree depth-first with an explicit stack, starting at this object. Each
    /// IGameParam found has its error count reset, validates itself, adds its errorCount to the
    /// total, and is pushed so its own fields are visited in turn. Returns the total, or 0 on any
    /// call after the first.
    /// </summary>
    public int tryValidate() {
        if (_isValidated) {
            return 0;
        }
        // Set before the walk, so an Instance read made during validation returns immediately
        // instead of starting another pass.
        _isValidated = true;

        int errorCount = 0;
        var visitStack = new Stack<object>();
        visitStack.Push(this);
        while (visitStack.Count > 0) {
            var currentObj = visitStack.Pop();
            var fields = _getAllParamFields(currentObj);
            foreach (var gp in fields) {
                gp.resetErrorCount();
                gp.tryValidate();
                errorCount += gp.errorCount;
                visitStack.Push(gp);
            }
        }
        // Logs only when at least one error was counted; the total is returned either way.
        if (errorCount > 0) {
            Debug.LogError("" + errorCount + " errors fixed when loading the game parameters");
        }
        return errorCount;
    }

    /// <summary>
    /// ProtoMember numbers identify each field in the protobuf binary, so a number already in use
    /// must not be given to a different field.
    /// </summary>
    [SerializeField]
    [GameParamStorage.TextNameAttribute("MgCommon")]
    [ProtoMember(1)]
    private MgCommonParam _mgCommonParam = new MgCommonParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("MgBlockGen")]
    [ProtoMember(3)]
    private MgBlockGenParam _mgBlockGenParam = new MgBlockGenParam();
    
    [SerializeField]
    [GameParamStorage.TextNameAttribute("MgScores")]
    [ProtoMember(4)]
    private MgScoresParam _mgScoresParam = new MgScoresParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("MgEncounters")]
    [ProtoMember(5)]
    private MgEncounterParam _mgEncounterParam = new MgEncounterParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("UnitDeck")]
    [ProtoMember(6)]
    private UnitDeckParam _unitDeckParam = new UnitDeckParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("UnitSelling")]
    [ProtoMember(7)]
    private UnitSellingParam _unitSellingParam = new UnitSellingParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("UnitCap")]
    [ProtoMember(8)]
    private UnitCapParam _unitCapParam = new UnitCapParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("UnitDrop")]
    [ProtoMember(9)]
    private UnitDropParam _unitDropParam = new UnitDropParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("UnitUpgrade")]
    [ProtoMember(10)]
    private UnitUpgradeParam _unitUpgradeParam = new UnitUpgradeParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("UnitFusion")]
    [ProtoMember(11)]
    private UnitFusionParam _unitFusionParam = new UnitFusionParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("UnitTags")]
    [ProtoMember(12)]
    private UnitTagsParam _unitTagsParam = new UnitTagsParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("UnitMgBonus")]
    [ProtoMember(13)]
    private UnitMgBonusParam _unitMgBonusParam = new UnitMgBonusParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("BattleReward")]
    [ProtoMember(14)]
    private BattleRewardParam _btlRewardParam = new BattleRewardParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("BattleRating")]
    [ProtoMember(15)]
    private BattleRatingParam _btlRatingParam = new BattleRatingParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("BattleRessurection")]
    [ProtoMember(16)]
    private BattleResurrectionParam _btlResurrectionParam = new BattleResurrectionParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("BattleCapture")]
    [ProtoMember(17)]
    private BattleCaptureParam _btlCaptureParam = new BattleCaptureParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("ServerBot")]
    [ProtoMember(19)]
    private BattleBotParam _btlBotParam = new BattleBotParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("BattleDraft")]
    [ProtoMember(20)]
    private BattleDraftParam _btlDraftParam = new BattleDraftParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("Store")]
    [ProtoMember(21)]
    private StoreParam _storeParam = new StoreParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("MgEffects")]
    [ProtoMember(22)]
    private MgEffectsParam _mgEffectsParam = new MgEffectsParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("MgAutoBuild")]
    [ProtoMember(23)]
    private MgAutoBuild _mgAutoBuild = new MgAutoBuild();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("EventParams")]
    [ProtoMember(24)]
    private EventParam _eventParam = new EventParam();   

    [SerializeField]
    [GameParamStorage.TextNameAttribute("ExpressionParams")]
    [ProtoMember(25)]
    private ExpressionParam _expressionParam = new ExpressionParam();

    /// <summary>
    /// Plain list of episode ids without a TextName; gameEpisodes and mainMissions resolve it into
    /// objects.
    /// </summary>
    [SerializeField]
    [ProtoMember(26)]
    private List<int> _episodes = new List<int>();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("SocialParams")]
    [ProtoMember(27)]
    private SocialParams _socialParams = new SocialParams();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("AdditionalContent")]
    [ProtoMember(28)]
    private AdditionalContentParam _additionalContentParam = new AdditionalContentParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("UnitEffect")]
    [ProtoMember(29)]
    private UnitEffectParam _unitEffectParam = new UnitEffectParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("BattlePvPArena")]
    [ProtoMember(30)]
    private BattlePvPArenaParam _btlPvPArenaParam = new BattlePvPArenaParam();

    /// <summary>
    /// This field and the next have no ProtoMember tag. protobuf-net reads only tagged members of a
    /// ProtoContract type, so both are left out of the binary and kept only in Unity's serialized
    /// asset.
    /// </summary>
    [SerializeField]
    [GameParamStorage.TextNameAttribute("MgMissionExt")]
    private MgMissionExtension _mgMissionExt = new MgMissionExtension();
    
    [SerializeField]
    [GameParamStorage.TextNameAttribute("MgAutoBuildVizParam")]
    private MgAutoBuildParam _mgAutoBuildParam = new MgAutoBuildParam();

    /// <summary>
    /// Each field from here on is marked ProtoIgnore, so these groups are absent from the protobuf
    /// binary and exist only in Unity's serialized asset.
    /// </summary>
    [SerializeField]
    [GameParamStorage.TextNameAttribute("BossIntro")]
    [ProtoBuf.ProtoIgnore]
    private BossIntroParam _bossIntroParam = new BossIntroParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("Open Graph custom ids")]
    [ProtoBuf.ProtoIgnore]
    private OpenGraphCustomIds _ogCustomIds = new OpenGraphCustomIds();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("UI")]
    [ProtoBuf.ProtoIgnore]
    private UiParam _uiParam = new UiParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("Booster config")]
    [ProtoBuf.ProtoIgnore]
    private BoosterParam _boosterParam = new BoosterParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("UILabelSymbols")]
    [ProtoBuf.ProtoIgnore]
    private LabelSymbolsParam _uiLabelSymbolsParam = new LabelSymbolsParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("StoreTutorial")]
    [ProtoBuf.ProtoIgnore]
    private StoreTutorialParam _storeTutorialParam = new StoreTutorialParam();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("UIRarityIcons")]
    [ProtoBuf.ProtoIgnore]
    private UiParamRarityIcons _uiParamRarityIcons = new UiParamRarityIcons();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("Goods Unpack params")]
    [ProtoBuf.ProtoIgnore]
    private GoodsUnpackParams _goodsUnpackParams = new GoodsUnpackParams();

    [SerializeField]
    [GameParamStorage.TextNameAttribute("Notification params")]
    [ProtoBuf.ProtoIgnore]
    private NotificationParam _notificationParams = new NotificationParam();
}
