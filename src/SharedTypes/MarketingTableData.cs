/*
 * Defines reward goods that share the IGoods and ITrackable contracts, plus the cost tables some
 * of them carry. All of them are mapped to MongoDB documents through the element-name constants
 * and tagged with Member indices. Each goods type offers DeepCopy, a Track text diff against
 * another instance of the same type, a Check gate, and Unpack, which handles delivery through the
 * OnGet and OnUnpackComplete callbacks. Crystal, ether package and ether wind goods credit a
 * resource counter at once. Creature goods add a unit and wait for its window to close, while
 * booster goods build a unit, play a booster opening and add the unit when unpacking completes.
 * CostTable turns its argument/multiplier records into a lazily built table function queried by
 * GetBy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;
using Common;
using static Spark;

namespace SharedTypes
{
    #region Boosters
    /// <summary>
    /// A booster reward for one unit id. Unpack creates the unit at a level taken from mission
    /// progress plus offset and plays the booster opening unless autoCollected is set. The unit is
    /// added to the collection in the completion handler. The loot, weight, increment,
    /// unique-table, offset-level and ether lists are persisted and copied, but no other method of
    /// this class reads them.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class BoosterGoods: ITrackable, IGoods 
    {
        /// <summary>
        /// Element names written to stored documents for the mapped properties below.
        /// </summary>
        [BsonIgnore]
        public const string UNIT = "unit";
        [BsonIgnore]
        public const string LOOT_TABLES = "lootTables";
        [BsonIgnore]
        public const string WEIGHTS = "weights";
        [BsonIgnore]
        public const string INCREMENTS = "increments";
        [BsonIgnore]
        public const string UNIQUE_TABLES = "uniqueTables";
        [BsonIgnore]
        public const string BOOSTER_SKIN_TYPE = "boosterSkinType";
        [BsonIgnore]
        public const string OFFSET_LEVELS = "offsetLevels";
        [BsonIgnore]
        public const string IS_ETHER = "isEther";
        [BsonIgnore]
        public const string OFFSET = "offset";
        [BsonIgnore]
        public const string IS_CURRENT_ETHER = "isCurrentEther";
        [BsonIgnore]
        public const string BOOSTER_INTERNAL_ID = "internalId";

        private int m_unitId;
        private List<int> m_lootTables;
        private List<int> m_weights;
        private List<int> m_increment;
        private List<int> m_uniqueTables;
        private BoosterSkinType m_boosterSkinType;
        private List<int> m_offsetLevels;
        private List<bool> m_isEther;
        private int m_offset;
        private bool m_isCurrentEther;
        private int m_boosterInternalId;

        #region Constuctors
        /// <summary>
        /// Lists start empty rather than null because DeepCopy passes each one to a List
        /// constructor, which throws on null.
        /// </summary>
        public BoosterGoods()
        {
            m_unitId = 0;
            m_lootTables = new List<int>();
            m_weights = new List<int>();
            m_increment = new List<int>();
            m_uniqueTables = new List<int>();
            m_offsetLevels = new List<int>();
            m_isEther = new List<bool>();
        }
        #endregion

        [Member(0)]
        [BsonElement(UNIT)]
        public int unitId
        {
            get { return m_unitId; }
            set { m_unitId = value; }
        }
        [Member(1)]
        [BsonElement(LOOT_TABLES)]
        public List<int> lootTables
        {
            get { return m_lootTables; }
            set { m_lootTables = value; }
        }
        [Member(2)]
        [BsonElement(WEIGHTS)]
        public List<int> weights
        {
            get { return m_weights; }
            set { m_weights = value; }
        }
        [Member(3)]
        [BsonElement(INCREMENTS)]
        public List<int> increments
        {
            get { return m_increment; }
            set { m_increment = value; }
        }
        [Member(4)]
        [BsonElement(UNIQUE_TABLES)]
        public List<int> uniqueTables
        {
            get { return m_uniqueTables; }
            set { m_uniqueTables = value; }
        }
        [Member(5)]
        [BsonElement(BOOSTER_SKIN_TYPE)]
        public BoosterSkinType boosterSkinType 
        {
            get { return m_boosterSkinType; }
            set { m_boosterSkinType = value; }
        }
        /// <summary>
        /// Runtime-only flag: it is not stored in documents and not carried by DeepCopy. When true,
        /// Unpack completes at once without the booster animation.
        /// </summary>
        [BsonIgnore] 
        public bool autoCollected { get; set; }
        [BsonElement(OFFSET_LEVELS)]
        [Member(6)]
        public List<int> offsetLevels
        {
            get { return m_offsetLevels; }
            set { m_offsetLevels = value; }
        }

        [BsonElement(IS_ETHER)]
        [Member(7)]
        public List<bool> isEther
        {
            get { return m_isEther; }
            set { m_isEther = value; }
        }

        [Member(8)]
        [BsonElement(OFFSET)]
        public int offset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }

        [Member(9)]
        [BsonElement(IS_CURRENT_ETHER)]
        public bool isCurrentEther
        {
            get { return m_isCurrentEther; }
            set { m_isCurrentEther = value; }
        }

        [BsonElement(BOOSTER_INTERNAL_ID)]
        [Member(10)]
        public int boosterInternalId
        {
            get { return m_boosterInternalId; }
            set { m_boosterInternalId = value; }
        }

        /// <summary>
        /// Each list is copied into a new List, so edits to the copy leave this object untouched.
        /// autoCollected and the callbacks are not copied.
        /// </summary>
        public IGoods DeepCopy()
        {
            BoosterGoods deepCopy = new BoosterGoods();

            deepCopy.unitId = unitId;
            deepCopy.lootTables = new List<int>(lootTables);
            deepCopy.weights = new List<int>(weights);
            deepCopy.increments = new List<int>(increments);
            deepCopy.uniqueTables = new List<int>(uniqueTables);
            deepCopy.boosterSkinType = boosterSkinType;
            deepCopy.offsetLevels = new List<int>(offsetLevels);
            deepCopy.isEther = new List<bool>(isEther);
            deepCopy.offset = offset;
            deepCopy.isCurrentEther = isCurrentEther;
            deepCopy.boosterInternalId = boosterInternalId;

            return deepCopy;
        }

        /// <summary>
        /// Reports only unitId, offset and boosterSkinType changes, one "name: old -&gt; new" line
        /// each. It returns an empty string when they match, and an argument of another type fails
        /// the cast.
        /// </summary>
        public string Track(object changedObj)
        {
            string info = string.Empty;
            BoosterGoods changed = (BoosterGoods)changedObj;
            if (unitId != changed.unitId)
            {
                info += string.Format("unitId: {0} -> {1}\n", unitId, changed.unitId);
            }

            if (offset != changed.offset)
            {
                info += string.Format("offset: {0} -> {1}\n", offset, changed.offset);
            }

            if (boosterSkinType != changed.boosterSkinType)
            {
                info += string.Format("boosterSkinType: {0} -> {1}\n", boosterSkinType, changed.boosterSkinType);
            }

            return info;
        }

        /// <summary>
        /// Rejects the booster when the unit collection already holds 30 or more units, that is, a
        /// count above 29.
        /// </summary>
        public bool Check()
        {
            if (UserData.UnitCollection.Count > 29)
                return false;
            return true;
        }
        public void Unpack()
        {
            var curMission = GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId);
            // The base level falls back to 1, with a warning, when the highest unlocked main
            // mission cannot be found.
            int actualBoosterLvl = 1;
            if (curMission == null)
            {
                UnityEngine.Debug.LogWarning("Cant get max unlocked mission for boosterLvl");
            }
            else
            {
                actualBoosterLvl = curMission.boosterLvlDrop;
            }
            // Example: boosterLvlDrop 5 and offset 2 give lvl 7. With MaxLevel 6, the instance
            // below is created at level 6, while the collection add in the completion handler
            // receives lvl 7.
            int lvl = actualBoosterLvl + offset;
            int n = Math.Min(lvl, UnitData.Get(unitId).MaxLevel);

            var ui = UnitInstance.Create(-1, unitId, n, Veltelix.BattleLogic.UnitVariation.Common, Veltelix.BattleLogic.UnitProperty.None, false);

            // Appended to any handler the caller already set, which runs first. This handler then
            // fires OnGet and adds the unit to the collection unless ui.wasSold is set.
            OnUnpackComplete += () =>
            {
                if (OnGet != null)
                    OnGet();
                if (!ui.wasSold)
                {
                    var res = UserData.UnitCollection.Add(unitId, lvl, true,false);
                    res.IsEther = isCurrentEther;
                }
            };
            // The ether flag, local save and drop event are applied before the bot and
            // auto-collect checks, so those early returns still get them when ui exists.
            if (ui != null)
            {
                ui.IsEther = isCurrentEther;

                if(DataSync.IsInit)
                    DataSync.LocalSaveAll();

                GameCore.Session.globalEventSystem.dispatch(new Ether.Events.UnitDropFromBoosterEventData(ui, UnitDrop.Pool.PoolType.Rare));  
  
            }
            // With the test bot enabled, Unpack returns without invoking OnUnpackComplete, so the
            // OnGet call and collection add in that handler do not run here.
            if (Testing.BotControl.BotEnabled)
            {
                return;
            }
            // Auto-collected boosters skip the animation and run the whole handler chain
            // immediately, including the collection add.
            if (autoCollected)
            {
                OnUnpackComplete();
                return;
            }
            // Pixel center of the booster camera; for example, 1920x1080 gives (960, 540).
            UnityEngine.Vector2 boosterCamCenter = UnityEngine.Vector2.zero;
            UnityEngine.Camera boosterCanera = EoUIRoot.instance.boosterCamera;
            boosterCamCenter.x = boosterCanera.pixelWidth / 2f;
            boosterCamCenter.y = boosterCanera.pixelHeight / 2f;

            UnityEngine.Vector2 boosterCamCenterScr = boosterCamCenter;
            UnityEngine.Camera cam = EoUIRoot.instance.boosterCamera;
            UnityEngine.Vector3 screenPoint = new UnityEngine.Vector3(boosterCamCenterScr.x * boosterCanera.pixelWidth, boosterCamCenterScr.y * boosterCanera.pixelHeight, 0);
            // The pixel center is projected into the world 270 units in front of the booster
            // camera, and the booster is created there.
            UnityEngine.Vector3 worldPoint = cam.ScreenToWorldPoint(new UnityEngine.Vector3(boosterCamCenterScr.x, boosterCamCenterScr.y, 270));
            var bb = BoosterController.Instance.CreateBooster(worldPoint, UnityEngine.Quaternion.identity, ui, cam);
            bb.skin.SetSkin(boosterSkinType);
            // The first callback queues the unit window and shows the collider window. The second
            // callback turns on ignoreSpecialInputEvents for the collider and unpack windows, then
            // hands OnUnpackComplete to the flash-appear effect before deactivating booster
            // effects. OnUnpackComplete is read only when that callback runs.
            BoosterController.Instance.ActivateBooster(() =>
            {
                EtherGUI.LogicTasksWrap.queueMetagameUnitWindow(ui, false, null, true, true);
                EoUIRoot.@get<ColliderWindow>().show(UIWindow.WindowMode.Animated, null);

            },

           () => 
           {
               
                EoUIRoot.@get<ColliderWindow>().ignoreSpecialInputEvents = true;
                EoUIRoot.@get<GoodsUnpackWindow>().ignoreSpecialInputEvents = true;
                EoUIRoot.repositionWindows();
                EoUIRoot.@get<UnitWindowRoot>().InitFlashAppear(OnUnpackComplete);
                BoosterController.Instance.StartDeactivateEffects();
           },cam);
        }


        #region IGoods Members


        /// <summary>
        /// Completion handler chain. Unpack appends the collection add with +=, so a caller that
        /// assigns this with = must do so before Unpack or that step is lost.
        /// </summary>
        public System.Action OnUnpackComplete { get; set; }

        public System.Action OnGet { get; set; }

        #endregion
    }
    #endregion

    #region MissionsData

    /// <summary>
    /// Persisted description of a resource grant: type, multiplier, count and period. It defaults
    /// to UserResource.NONE with zeros, and the property spelled recourceType maps to the
    /// resourceType element.
    /// </summary>
    [BsonIgnoreExtraElements]
    class BoosterResource
    {
        [BsonIgnore]
        public const string RESOURCE_TYPE = "resourceType";
        [BsonIgnore]
        public const string MULTIPLIER = "multiplier";
        [BsonIgnore]
        public const string COUNT = "count";
        [BsonIgnore]
        public const string PERIOD = "period";

        private UserResource m_resourceType;
        private float m_multiplier;
        private int m_count;
        /// <summary>
        /// Reachable directly as a public field as well as through the period property.
        /// </summary>
        public int m_period;

        public BoosterResource()
        {
            m_resourceType = UserResource.NONE;
            m_multiplier = 0;
            m_count = 0;
            m_period = 0;
        }

        [Member(0)]
        [BsonElement (RESOURCE_TYPE)]
        public UserResource recourceType
        {
            get { return m_resourceType; }
            set { m_resourceType = value; }
        }

        [Member(1)]
        [BsonElement(MULTIPLIER)]
        public float multiplier
        {
            get { return m_multiplier; }
            set { m_multiplier = value; }
        }

        [Member(2)]
        [BsonElement(COUNT)]
        public int count
        {
            get { return m_count; }
            set { m_count = value; }
        }

        [BsonElement(PERIOD)]
        [Member(3)]
        public int period
        {
            get { return m_period; }
            set { m_period = value; }
        }

    }
    #endregion


    #region CostTable

    /// <summary>
    /// One point of a cost table: an integer argument and the multiplier it maps to.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class CostTableRecord
    {
        [BsonIgnore]
        public const string ARGUMENT = "argument";
        [BsonIgnore]
        public const string MULTIPLIER = "multiplier";

        private int m_argument;
        private float m_multiplier;

        public CostTableRecord()
        {
        }

        [Member(0)]
        [BsonElement(ARGUMENT)]
        public int argument
        {
            get { return m_argument; }
            set { m_argument = value; }
        }

        [BsonElement(MULTIPLIER)]
        [Member(1)]
        public float multiplier
        {
            get { return m_multiplier; }
            set { m_multiplier = value; }
        }


    }

    /// <summary>
    /// A list of cost records, queried through GetBy by way of a table function built from them.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class CostTable
    {

        #region Private Fields
        [BsonIgnore]
        public const string COST_RECORDS = "costRecords";

        private List<CostTableRecord> m_costRecords;
        /// <summary>
        /// Built on first use from the records present then and never reset. Records added, or a
        /// list assigned, after the first GetBy do not change its results.
        /// </summary>
        private Common.LinearTableFunction m_cached_function;
        #endregion

        #region Constructors
        public CostTable()
        {
            m_costRecords = new List<CostTableRecord>();
        }
        #endregion

        #region Getters
        [BsonElement(COST_RECORDS)] 
        [Member(0)]
        public List<CostTableRecord> costRecords
        {
            get { return m_costRecords; }
            set { m_costRecords = value; }
        }

        private Common.LinearTableFunction cached_function
        {
            get
            {
                if (m_cached_function == null)
                {
                    m_cached_function = new Common.LinearTableFunction();
                    List<Common.LinearTableFunction.ParameterValuePair> list = new List<Common.LinearTableFunction.ParameterValuePair>();
                    // Each record becomes an (argument as float, multiplier) pair, kept in list
                    // order.
                    for (int i = 0; i < m_costRecords.Count; ++i)
                    {
                        Common.LinearTableFunction.ParameterValuePair pair = new Common.LinearTableFunction.ParameterValuePair((float)UnityEngine.Mathf.RoundToInt(m_costRecords[i].argument), m_costRecords[i].multiplier);
                        list.Add(pair);
                    }
                    m_cached_function.setList(list);
                }          

                return m_cached_function;
            }
        }
        #endregion

        #region Setters
        #endregion

        /// <summary>
        /// Copies each record into a new CostTableRecord but not the cached function, so the copy
        /// builds its own from its records on its first GetBy.
        /// </summary>
        public CostTable DeepCopy()
        {
            CostTable deepCopy = new CostTable();

            foreach (CostTableRecord record in costRecords)
            {
                deepCopy.costRecords.Add(new CostTableRecord { argument = record.argument, multiplier = record.multiplier });
            }

            return deepCopy;
        }

        /// <summary>
        /// The first call fixes the cached function; later calls evaluate that same function at
        /// value.
        /// </summary>
        public float GetBy(int value)
        {
            return cached_function.evaluate(value);
        }
    }
    #endregion



    /// <summary>
    /// A reward of one unit at a fixed id and level. Unpack adds the unit to the collection
    /// straight away and fires OnUnpackComplete only when the unit window closes.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class CreatureGoods: ITrackable, IGoods 
    {
         #region Private Fields

        [BsonIgnore]
        public const string UNIT_ID = "unitId";
        [BsonIgnore]
        public const string UNIT_LVL = "unitLvl";
        [BsonIgnore]
        public const string IS_ETHER = "isEther";

        private int m_unitId;
        private int m_unitLvl;
        private bool m_isEther;

        #endregion

        #region Constructors
        /// <summary>
        /// unitId starts at -1 and the level at 0 until set from data; isEther defaults to false.
        /// </summary>
        public CreatureGoods()
        {
            m_unitId = -1;
            m_unitLvl = 0;
        }
        #endregion

        #region Getters

        [BsonElement(UNIT_ID)] 
         [Member(0)]
        public int unitId
        {
            get { return m_unitId; }
            set { m_unitId = value; }
        }

        [BsonElement (UNIT_LVL)]
        [Member(1)]
        public int unitLvl
        {
            get { return m_unitLvl; }
            set { m_unitLvl = value; }
        }

        [BsonElement(IS_ETHER)]
        [Member(2)]
        public bool isEther
        {
            get { return m_isEther; }
            set { m_isEther = value; }
        }

        [BsonIgnore]
        public bool autoCollected { get; set; }
        #endregion

        #region Setters
        #endregion

        /// <summary>
        /// The copy carries unitId and unitLvl only. isEther, autoCollected and the callbacks keep
        /// their defaults in the copy.
        /// </summary>
        public IGoods DeepCopy()
        {
            CreatureGoods deepCopy = new CreatureGoods();

            deepCopy.unitId = unitId;
            deepCopy.unitLvl = unitLvl;

            return deepCopy;

        }

        public void Unpack()
        {
          
            // The unit is added and, if DataSync is initialized, saved locally before OnGet fires
            // and before the window is queued.
            var ui = UserData.UnitCollection.Add(unitId, unitLvl,true,false);
            if (ui != null)
            {
                ui.IsEther = isEther;

                if (DataSync.IsInit)
                    DataSync.LocalSaveAll();
            }
   
            if (OnGet != null)
                OnGet();
            // The queued window's close fires OnUnpackComplete. Clearing onClose inside the
            // handler keeps a later close from firing it again.
            Logic.ShowUnitWindowTask task = EtherGUI.LogicTasksWrap.queueMetagameUnitWindow(ui, true, null, false, true);
            task.onClose = () =>
            {
                if (OnUnpackComplete != null)
                    OnUnpackComplete();
                task.onClose = null;
            };
        }

        /// <summary>
        /// Compares unitId and unitLvl only, so isEther changes are not reported; an empty string
        /// means no difference.
        /// </summary>
        public string Track(object changedObj)
        {
            string info = string.Empty;
            CreatureGoods changed = (CreatureGoods)changedObj;
            if (unitId != changed.unitId)
            {
                info += string.Format("unitId: {0} -> {1}\n", unitId, changed.unitId);
            }

            if (unitLvl != changed.unitLvl)
            {
                info += string.Format("unitLvl: {0} -> {1}\n", unitLvl, changed.unitLvl);
            }

            return info;
        }

        /// <summary>
        /// One "name: value" line each for unitId and unitLvl.
        /// </summary>
        public override string ToString()
        {
            string str = string.Empty;

            str += string.Format("unitId: {0}\n", unitId);
            str += string.Format("unitLvl: {0}\n", unitLvl);

            return str;
        }

        public bool Check()
        {
            return true;
        }
        #region IGoods Members


        public System.Action OnUnpackComplete { get; set; }

        public System.Action OnGet { get; set; }

        #endregion
    }

    #region CrystalGoods


   /// <summary>
   /// A crystal reward: Unpack adds count crystals to the user's stats. The cost tables, actualCost
   /// and resourceIcon are copied and persisted, but Unpack does not use them.
   /// </summary>
   [BsonIgnoreExtraElements]
   public class CrystalGoods: ITrackable, IGoods 
    {
       #region Private Fields

       [BsonIgnore]
       public const string COST_TABLE = "costTable";
       [BsonIgnore]
       public const string COST_MISSION_TABLE = "costMissionTable";
       [BsonIgnore]
       public const string COUNT = "count";
       [BsonIgnore]
       public const string ACTUAL_COST = "actualCost";
       [BsonIgnore]
       public const string RESOURCE_ICON = "resourceIcon";

        private CostTable m_costTable;
        private CostTable m_costMissionTable;
        private int m_count;
        /// <summary>
        /// Holds actualCost in Integrity-encoded form; read and write it only through the
        /// actualCost property.
        /// </summary>
        private int m_actualCost;
        private ResourceSkin m_resourceIcon;

        #endregion

        #region Constructors
        public CrystalGoods()
        {
            m_costTable = new CostTable();
            m_costMissionTable = new CostTable();
            m_count = 0;
        }
        #endregion

        #region Getters

        [BsonElement(COST_TABLE)] 
         [Member(0)]
        public CostTable costTable
        {
            get { return m_costTable; }
            set { m_costTable = value; }
        }

        [BsonElement (COST_MISSION_TABLE)] 
        [Member(1)]
        public CostTable costMissionTable
        {
            get { return m_costMissionTable; }
            set { m_costMissionTable = value; }
        }

        [BsonElement(COUNT)]
        [Member(2)]
        public int count
        {
            get { return m_count; }
            set { m_count = value; }
        }
        [BsonElement (ACTUAL_COST)]
        [Member(3)]
        public int actualCost
        {
            // The getter decodes and the setter encodes, so callers and the mapped element see the
            // plain value while the field holds the encoded one.
            get { return Integrity.decode(m_actualCost); }
            set { m_actualCost = Integrity.encode(value); }
        }

        [BsonElement (RESOURCE_ICON)] 
        [Member(4)]
        public ResourceSkin resourceIcon
        {
            get { return m_resourceIcon; }
            set { m_resourceIcon = value; }
        }

        [BsonIgnore]
        public bool autoCollected { get; set; }
      


        #endregion

        #region Setters
        #endregion
        public IGoods DeepCopy()
        {
            CrystalGoods deepCopy = new CrystalGoods();

            // Each cost table is copied record by record, so the copy gets independent tables with
            // their own cached functions.
            deepCopy.costTable = costTable.DeepCopy();
            deepCopy.costMissionTable = costMissionTable.DeepCopy();
            deepCopy.count = count;
            // Going through both properties decodes and then re-encodes, so the copy stores its
            // own encoded value.
            deepCopy.actualCost = actualCost;
            deepCopy.resourceIcon = resourceIcon;

            return deepCopy;
        }

        /// <summary>
        /// Reports count and actualCost differences, compared as decoded values; the cost tables
        /// and icon are not compared.
        /// </summary>
        public string Track(object changedObj)
        {
            string info = string.Empty;
            CrystalGoods changed = (CrystalGoods)changedObj;
            if (count != changed.count)
            {
                info += string.Format("count: {0} -> {1}\n", count, changed.count);
            }

            if (actualCost != changed.actualCost)
            {
                info += string.Format("actualCost: {0} -> {1}\n", actualCost, changed.actualCost);
            }

            return info;
        }

        public bool Check()
        {
            return true;
        }

        #region IGoods Members
        /// <summary>
        /// Calls OnGet, credits count to CRYSTALS, then calls OnUnpackComplete, all before
        /// returning; a null callback is skipped.
        /// </summary>
        public void Unpack()
        {
            if (OnGet != null)
                OnGet();

            UserData.Stats.IncrResource(UserResource.CRYSTALS, count);

            if (OnUnpackComplete != null)
                OnUnpackComplete();
        }

        #endregion


        #region IGoods Members



        public System.Action OnUnpackComplete { get; set; }


        public System.Action OnGet { get; set; }

        #endregion
    }
    #endregion

    #region EtherPackageGoods

    /// <summary>
    /// An ether reward credited from etherCount by Unpack; its Member indices are 100 and 101
    /// rather than starting at 0.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class EtherPackageGoods : ITrackable, IGoods
    {
        #region Private Fields 
        [BsonIgnore]
        public const string ETHER_COUNT = "etherCount";
        [BsonIgnore]
        public const string RESOURCE_ICON = "resourceIcon";


        private int m_etherCount;
        private ResourceSkin m_resourceIcon;

        #endregion


        #region Constructors
        public EtherPackageGoods()
        {
            m_etherCount = 0;
        }
        #endregion

        #region Getters
         [BsonElement(ETHER_COUNT)]
         [Member(100)]
        public int etherCount
        {
            get { return m_etherCount; }
            set { m_etherCount = value; }
        }

         [BsonElement (RESOURCE_ICON)]
         [Member(101)]
        public ResourceSkin resourceIcon
        {
            get { return m_resourceIcon; }
            set { m_resourceIcon = value; }
        }
        [BsonIgnore]
        public bool autoCollected { get; set; }
        #endregion

        #region Setters
        #endregion

        /// <summary>
        /// Only etherCount is copied; resourceIcon stays at its default in the copy.
        /// </summary>
        public IGoods DeepCopy()
        {
            EtherPackageGoods deepCopy = new EtherPackageGoods();

            deepCopy.etherCount = etherCount;

            return deepCopy;
        }

        /// <summary>
        /// Reports only an etherCount change; an empty string means the counts match.
        /// </summary>
        public string Track(object changedObj)
        {
            string info = string.Empty;
            EtherPackageGoods changed = (EtherPackageGoods)changedObj;
            if (etherCount != changed.etherCount)
            {
                info += string.Format("etherCount: {0} -> {1}\n", etherCount, changed.etherCount);
            }

            return info;
        }

        public override string ToString()
        {
            string str = string.Empty;

            str += string.Format("etherCount: {0}\n", etherCount);

            return str;
        }

        public bool Check()
        {
            return true;
        }

        /// <summary>
        /// Calls OnGet, credits etherCount to ETHER, then calls OnUnpackComplete; a null callback
        /// is skipped.
        /// </summary>
        public void Unpack()
        {
            if (OnGet != null)
                OnGet();

            UserData.Stats.IncrResource(UserResource.ETHER, etherCount);

            if (OnUnpackComplete != null)
                OnUnpackComplete();
        }

        public System.Action OnUnpackComplete { get; set; }

        public System.Action OnGet { get; set; }
    }
    #endregion

    #region EtherWindGoods

    /// <summary>
    /// An ether-wind reward. Unlike CrystalGoods, actualCost is stored as a plain value with no
    /// Integrity encoding.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class EtherWindGoods: ITrackable, IGoods 
    {
        #region Private Fields

        [BsonIgnore]
        public const string COST_TABLE = "costTable";
        [BsonIgnore]
        public const string COUNT = "count";
        [BsonIgnore]
        public const string ACTUAL_COST = "actualCost";
        [BsonIgnore]
        public const string RESOURCE_ICON = "resourceIcon";

        private CostTable m_costTable;
        private int m_count;
        private int m_actualCost;
        private ResourceSkin m_resourceIcon;

        #endregion

        #region Constructors
        public EtherWindGoods()
        {
            m_costTable = new CostTable();
            m_count = 0;
        }
        #endregion

        #region Getters
        [Member(0)]
        [BsonElement(COST_TABLE)]
        public CostTable costTable
        {
            get { return m_costTable; }
            set { m_costTable = value; }
        }

        [BsonElement(COUNT)]
        [Member(1)]
        public int count
        {
            get { return m_count; }
            set { m_count = value; }
        }

        [Member(2)]
        [BsonElement (ACTUAL_COST)]
        public int actualCost
        {
            get { return m_actualCost; }
            set { m_actualCost = value; }
        }

        [BsonElement (RESOURCE_ICON)]
        [Member(3)]
        public ResourceSkin resourceIcon
        {
            get { return m_resourceIcon; }
            set { m_resourceIcon = value; }
        }
        [BsonIgnore]
        public bool autoCollected { get; set; }
        #endregion

        #region Setters
        #endregion

        /// <summary>
        /// Copies every persisted field, including a record-by-record copy of the cost table.
        /// </summary>
        public IGoods DeepCopy()
        {
            EtherWindGoods deepCopy = new EtherWindGoods();

            deepCopy.costTable = costTable.DeepCopy();
            deepCopy.count = count;
            deepCopy.actualCost = actualCost;
            deepCopy.resourceIcon = resourceIcon;

            return deepCopy;
        }

        /// <summary>
        /// Reports count and actualCost differences only; the cost table and icon are not compared.
        /// </summary>
        public string Track(object changedObj)
        {
            string info = string.Empty;
            EtherWindGoods changed = (EtherWindGoods)changedObj;
            if (count != changed.count)
            {
                info += string.Format("count: {0} -> {1}\n", count, changed.count);
            }

            if (actualCost != changed.actualCost)
            {
                info += string.Format("actualCost: {0} -> {1}\n", actualCost, changed.actualCost);
            }

            return info;
        }

        public bool Check()
        {
            return true;
        }

        #region IGoods Members

        /// <summary>
        /// Calls OnGet, credits count to ETHER_WIND, then calls OnUnpackComplete, all before
        /// returning.
        /// </summary>
        public void Unpack()
        {
            if (OnGet != null)
                OnGet();
            
            UserData.Stats.IncrResource(UserResource.ETHER_WIND, count);

            if (OnUnpackComplete != null)
                OnUnpackComplete();
        }

        #endregion

     


        #region IGoods Members


        public System.Action OnUnpackComplete { get; set; }


        public System.Action OnGet { get; set; }

        #endregion
    }
    #endregion
}
