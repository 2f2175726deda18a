using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// One shop item or mail letter: its price and the goods it holds, kept in one list per goods
    /// kind. content lists them all together; Add and Remove put a goods into, or take it out of,
    /// the list of its kind.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class GoodsPackage
    {
        [BsonIgnore]
        public const string GOODS_ID = "goodsId";
        [BsonIgnore]
        public const string SHOP_ID = "shopId";
        [BsonIgnore]
        public const string RESOURCE_TYPE = "resourceType";
        [BsonIgnore]
        public const string COST = "cost";
        [BsonIgnore]
        public const string BASE_COST = "baseCost";
        [BsonIgnore]
        public const string DISCOUNT = "discount";
        [BsonIgnore]
        public const string COST_STRING = "costString";
        [BsonIgnore]
        public const string QUANTITY = "quantity";
        [BsonIgnore]
        public const string TIER = "tier";
        [BsonIgnore]
        public const string MAILBOX_NAME = "mailboxName";
        [BsonIgnore]
        public const string MAILBOX_DESC = "mailboxDesc";
        [BsonIgnore]
        public const string CREATURE_GOODS = "creatureGoods";
        [BsonIgnore]
        public const string BOOSTER_GOODS = "boosterGoods";
        [BsonIgnore]
        public const string CRYSTAL_GOODS = "crystalGoods";
        [BsonIgnore]
        public const string ETHER_WIND_GOODS = "etherWindGoods";
        [BsonIgnore]
        public const string ETHER_PACKAGE_GOODS = "etherPackageGoods";
        [BsonIgnore]
        public const string HONOR_PACKAGE_GOODS = "honorPackageGoods";
        [BsonIgnore]
        public const string JOKER_PACKAGE_GOODS = "jokerPackageGoods";
        [BsonIgnore]
        public const string ACTUAL_COST = "actualCost";

        private int m_goodsId;
        private string m_shopId;
        private UserResource m_resourceType;
        private int m_cost;
        private int m_baseCost;
        private int m_discount;
        private string m_costString;
        private int m_quantity;
        private int m_tier;
        private Dictionary<string, string> m_mailboxName;
        private Dictionary<string, string> m_mailboxDesc;
        private List<CreatureGoods> m_creatureGoods;
        private List<BoosterGoods> m_boosterGoods;
        private List<CrystalGoods> m_crystalGoods;
        private List<EtherWindGoods> m_etherWindGoods;
        private List<EtherPackageGoods> m_etherPackageGoods;
        private List<HonorPackageGoods> m_honorPackageGoods;
        private List<JokerPackageGoods> m_jokerPackageGoods;
        private int m_actualCost;

        public GoodsPackage()
        {
            m_goodsId = -1;
            m_shopId = string.Empty;
            m_resourceType = UserResource.NONE;
            m_costString = string.Empty;
            m_quantity = 1;
            m_mailboxName = new Dictionary<string, string>();
            m_mailboxDesc = new Dictionary<string, string>();
            m_creatureGoods = new List<CreatureGoods>();
            m_boosterGoods = new List<BoosterGoods>();
            m_crystalGoods = new List<CrystalGoods>();
            m_etherWindGoods = new List<EtherWindGoods>();
            m_etherPackageGoods = new List<EtherPackageGoods>();
            m_honorPackageGoods = new List<HonorPackageGoods>();
            m_jokerPackageGoods = new List<JokerPackageGoods>();
        }

        [BsonElement(GOODS_ID)]
        [Member(0)]
        public int goodsId
        {
            get { return m_goodsId; }
            set { m_goodsId = value; }
        }

        /// <summary>
        /// The store's product id, for goods bought with REAL_MONEY.
        /// </summary>
        [BsonElement(SHOP_ID)]
        [Member(1)]
        public string shopId
        {
            get { return m_shopId; }
            set { m_shopId = value; }
        }

        [BsonElement(RESOURCE_TYPE)]
        [Member(2)]
        public UserResource resourceType
        {
            get { return m_resourceType; }
            set { m_resourceType = value; }
        }

        /// <summary>
        /// The price in resourceType; consumables are charged GetActualCrystalsCost instead.
        /// </summary>
        [BsonElement(COST)]
        [Member(3)]
        public int cost
        {
            get { return m_cost; }
            set { m_cost = value; }
        }

        /// <summary>
        /// The price before discount.
        /// </summary>
        [BsonElement(BASE_COST)]
        [Member(4)]
        public int baseCost
        {
            get { return m_baseCost; }
            set { m_baseCost = value; }
        }

        /// <summary>
        /// Percent off baseCost; above 0 the shop marks the item as on sale.
        /// </summary>
        [BsonElement(DISCOUNT)]
        [Member(5)]
        public int discount
        {
            get { return m_discount; }
            set { m_discount = value; }
        }

        /// <summary>
        /// The price as the shop shows it, for goods that are not consumables.
        /// </summary>
        [BsonElement(COST_STRING)]
        [Member(6)]
        public string costString
        {
            get { return m_costString; }
            set { m_costString = value; }
        }

        /// <summary>
        /// How many copies of the package one purchase gives.
        /// </summary>
        [BsonElement(QUANTITY)]
        [Member(7)]
        public int quantity
        {
            get { return m_quantity; }
            set { m_quantity = value; }
        }

        /// <summary>
        /// The price tier of a REAL_MONEY package, in whole dollars.
        /// </summary>
        [BsonElement(TIER)]
        [Member(8)]
        public int tier
        {
            get { return m_tier; }
            set { m_tier = value; }
        }

        /// <summary>
        /// Letter title by language key.
        /// </summary>
        [BsonElement(MAILBOX_NAME)]
        [Member(9)]
        public Dictionary<string, string> mailboxName
        {
            get { return m_mailboxName; }
            set { m_mailboxName = value; }
        }

        /// <summary>
        /// Letter text by language key; "[?]" in it stands for the number of goods.
        /// </summary>
        [BsonElement(MAILBOX_DESC)]
        [Member(10)]
        public Dictionary<string, string> mailboxDesc
        {
            get { return m_mailboxDesc; }
            set { m_mailboxDesc = value; }
        }

        [BsonElement(CREATURE_GOODS)]
        [Member(11)]
        public List<CreatureGoods> creatureGoods
        {
            get { return m_creatureGoods; }
            set { m_creatureGoods = value; }
        }

        [BsonElement(BOOSTER_GOODS)]
        [Member(12)]
        public List<BoosterGoods> boosterGoods
        {
            get { return m_boosterGoods; }
            set { m_boosterGoods = value; }
        }

        [BsonElement(CRYSTAL_GOODS)]
        [Member(13)]
        public List<CrystalGoods> crystalGoods
        {
            get { return m_crystalGoods; }
            set { m_crystalGoods = value; }
        }

        [BsonElement(ETHER_WIND_GOODS)]
        [Member(14)]
        public List<EtherWindGoods> etherWindGoods
        {
            get { return m_etherWindGoods; }
            set { m_etherWindGoods = value; }
        }

        [BsonElement(ETHER_PACKAGE_GOODS)]
        [Member(15)]
        public List<EtherPackageGoods> etherPackageGoods
        {
            get { return m_etherPackageGoods; }
            set { m_etherPackageGoods = value; }
        }

        [BsonElement(HONOR_PACKAGE_GOODS)]
        [Member(16)]
        public List<HonorPackageGoods> honorPackageGoods
        {
            get { return m_honorPackageGoods; }
            set { m_honorPackageGoods = value; }
        }

        [BsonElement(JOKER_PACKAGE_GOODS)]
        [Member(17)]
        public List<JokerPackageGoods> jokerPackageGoods
        {
            get { return m_jokerPackageGoods; }
            set { m_jokerPackageGoods = value; }
        }

        /// <summary>
        /// What the purchase was charged, set when the order is processed; serialized so that
        /// the copies made of the package keep it.
        /// </summary>
        [BsonElement(ACTUAL_COST)]
        [Member(18)]
        public int actualCost
        {
            get { return m_actualCost; }
            set { m_actualCost = value; }
        }

        /// <summary>
        /// Every goods of the package, kind by kind; built anew on each read, so Add and Remove
        /// show in the next read.
        /// </summary>
        [BsonIgnore]
        public List<IGoods> content
        {
            get
            {
                var all = new List<IGoods>();
                all.AddRange(m_creatureGoods.ConvertAll(g => (IGoods)g));
                all.AddRange(m_boosterGoods.ConvertAll(g => (IGoods)g));
                all.AddRange(m_crystalGoods.ConvertAll(g => (IGoods)g));
                all.AddRange(m_etherWindGoods.ConvertAll(g => (IGoods)g));
                all.AddRange(m_etherPackageGoods.ConvertAll(g => (IGoods)g));
                all.AddRange(m_honorPackageGoods.ConvertAll(g => (IGoods)g));
                all.AddRange(m_jokerPackageGoods.ConvertAll(g => (IGoods)g));
                return all;
            }
        }

        public void Add(IGoods goods)
        {
            if (goods is CreatureGoods)
                m_creatureGoods.Add((CreatureGoods)goods);
            else if (goods is BoosterGoods)
                m_boosterGoods.Add((BoosterGoods)goods);
            else if (goods is CrystalGoods)
                m_crystalGoods.Add((CrystalGoods)goods);
            else if (goods is EtherWindGoods)
                m_etherWindGoods.Add((EtherWindGoods)goods);
            else if (goods is EtherPackageGoods)
                m_etherPackageGoods.Add((EtherPackageGoods)goods);
            else if (goods is HonorPackageGoods)
                m_honorPackageGoods.Add((HonorPackageGoods)goods);
            else if (goods is JokerPackageGoods)
                m_jokerPackageGoods.Add((JokerPackageGoods)goods);
            else
                UnityEngine.Debug.LogError(string.Format("GoodsPackage can't hold goods of type {0}", goods == null ? "null" : goods.GetType().ToString()));
        }

        /// <summary>
        /// Removes that very goods; another goods with equal values stays.
        /// </summary>
        public bool Remove(IGoods goods)
        {
            if (goods is CreatureGoods)
                return m_creatureGoods.Remove((CreatureGoods)goods);
            if (goods is BoosterGoods)
                return m_boosterGoods.Remove((BoosterGoods)goods);
            if (goods is CrystalGoods)
                return m_crystalGoods.Remove((CrystalGoods)goods);
            if (goods is EtherWindGoods)
                return m_etherWindGoods.Remove((EtherWindGoods)goods);
            if (goods is EtherPackageGoods)
                return m_etherPackageGoods.Remove((EtherPackageGoods)goods);
            if (goods is HonorPackageGoods)
                return m_honorPackageGoods.Remove((HonorPackageGoods)goods);
            if (goods is JokerPackageGoods)
                return m_jokerPackageGoods.Remove((JokerPackageGoods)goods);
            return false;
        }

        /// <summary>
        /// Crystals and ether wind are consumables: their price rises with the amount bought
        /// today and is reset each day.
        /// </summary>
        public bool IsConsumables()
        {
            return m_crystalGoods.Count > 0 || m_etherWindGoods.Count > 0;
        }

        /// <summary>
        /// Sets each consumable's actualCost to cost times its cost table's multiplier for
        /// boughtToday; crystals are also multiplied by their mission table's value for
        /// missionOrder. E.g. cost 10, multipliers 1.5 and 2 give 30. Rounded half up.
        /// </summary>
        public void UpdateCrystalsCost(int boughtToday, int missionOrder)
        {
            foreach (var goods in m_crystalGoods)
            {
                goods.actualCost = (int)(cost * goods.costTable.GetBy(boughtToday) * goods.costMissionTable.GetBy(missionOrder) + 0.5f);
            }
            foreach (var goods in m_etherWindGoods)
            {
                goods.actualCost = (int)(cost * goods.costTable.GetBy(boughtToday) + 0.5f);
            }
        }

        /// <summary>
        /// The price at the start of a day, when nothing is bought yet.
        /// </summary>
        public void ResetCrystalsCost(int missionOrder)
        {
            UpdateCrystalsCost(0, missionOrder);
        }

        public int GetActualCrystalsCost()
        {
            int sum = 0;
            foreach (var goods in m_crystalGoods)
                sum += goods.actualCost;
            foreach (var goods in m_etherWindGoods)
                sum += goods.actualCost;
            return sum;
        }
    }
}
