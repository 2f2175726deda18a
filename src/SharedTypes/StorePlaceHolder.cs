using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    [BsonIgnoreExtraElements]
#if SERVER_LOGIC
    [BsonDiscriminator(Required = true)]
#endif
    public class StorePlaceHolder
    {
        [BsonIgnore]
        public const int MAX_COLUMNS_PER_PAGE = 2;

        [BsonIgnore]
        public const string POSITION="position";

        [BsonIgnore]
        public const string IS_OCCUPIES_TWO = "isOccupiesWholeRow";

        [BsonIgnore]
        public const string GOODS_ID = "goodsId";

        [BsonIgnore]
        public const string ADD_GOODS = "addGoods";

        [BsonIgnore]
        public const string NAME = "name";

        [BsonIgnore]
        public const string DESC = "desc";

        [BsonIgnore]
        public const string PLATFORMS="platforms";

        [BsonIgnore]
        public const string CLEARED_FOR_SALE = "clearedForSale";

        [BsonIgnore]
        public const string IMAGE_LINK_ID = "imageLinkId";

        [BsonIgnore]
        public const string ICON_LINK_ID = "iconLinkId";

        [BsonIgnore]
        public const string MIN_TIME = "minTime";

        [BsonIgnore]
        public const string MAX_TIME = "maxTime";

        [BsonIgnore]
        public const string ID = "id";

        [BsonIgnore]
        public const string MAX_COUNT = "maxCount";

        [BsonIgnore]
        public const string IS_COUNT_LIMIT = "isCountLimit";

        [BsonIgnore]
        public const string IS_TIME_LIMIT = "isTimeLimit";

        private int m_position;
        private bool m_isOccupiesWholeRow;
        private int m_goodsId;
        private int m_additionalGoodsId;
        private Dictionary<string, string> m_name;
        private Dictionary<string, string> m_desc;
        private SupportedPlatform m_platforms;
        private bool m_clearedForSale;
        private string m_imageLinkId;
        private string m_iconLinkId;
        private int m_minTime;
        private int m_maxTime;
        private int m_id;
        private int m_maxCount;
        private bool m_isCountLimit;
        private bool m_isTimeLimit;

        public StorePlaceHolder() {
            m_position = 0;
            m_isOccupiesWholeRow = false;
            m_goodsId = -1;
            m_additionalGoodsId = -1;
            m_name = new Dictionary<string, string>();
            m_desc = new Dictionary<string, string>();
            m_platforms = SupportedPlatform.OTHER;
            m_clearedForSale = true;
        }

        [BsonElement(POSITION)]
        [Member(0)]
        public int position {
            get {
                return m_position;
            }
            set {
                m_position = value;
            }
        }
        
        [BsonElement(IS_OCCUPIES_TWO)]
        [Member(1)]
        public bool isOccupiesWholeRow {
            get {
                return m_isOccupiesWholeRow;
            }
            set {
                m_isOccupiesWholeRow = value;
            }
        }

        [BsonElement(GOODS_ID)]
        [Member(2)]
        public int goodsId {
            get {
                return m_goodsId;
            }
            set {
                m_goodsId = value;
            }
        }

        [BsonElement(ADD_GOODS)]
        [Member(3)]
        public int additionalGoodsId {
            get {
                return m_additionalGoodsId;
            }
            set {
                m_additionalGoodsId = value;
            }
        }
        
        [BsonElement(NAME)]
        [Member(5)]
        public Dictionary<string, string> name {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }
        
        [BsonElement(DESC)]
        [Member(6)]
        public Dictionary<string, string> desc {
            get {
                return m_desc;
            }
            set {
                m_desc = value;
            }
        }
        
        [BsonElement(PLATFORMS)]
        [Member(8)]
        public SupportedPlatform platforms {
            get {
                return m_platforms;
            }
            set {
                m_platforms = value;
            }
        }

        [BsonElement(CLEARED_FOR_SALE)]
        [Member(9)]
        public bool clearedForSale {
            get {
                return m_clearedForSale;
            }
            set {
                m_clearedForSale = value;
            }
        }
        
        [BsonElement(IMAGE_LINK_ID)]
        [Member(10)]
        public string imageLinkId {
            get {
                return m_imageLinkId;
            }
            set {
                m_imageLinkId = value;
            }
        }

        
        [BsonElement(ICON_LINK_ID)]
        [Member(11)]
        public string iconLinkId {
            get {
                return m_iconLinkId;
            }
            set {
                m_iconLinkId = value;
            }
        }

        
        [BsonElement(MIN_TIME)]
        [Member(12)]
        public int minTime {
            get {
                return m_minTime;
            }
            set {
                m_minTime = value;
            }
        }

        
        [BsonElement(MAX_TIME)]
        [Member(13)]
        public int maxTime {
            get {
                return m_maxTime;
            }
            set {
                m_maxTime = value;
            }
        }

        
        [BsonElement(ID)]
        [Member(14)]
        public int id {
            get {
                return m_id;
            }
            set {
                m_id = value;
            }
        }

        
        [BsonElement(MAX_COUNT)]
        [Member(15)]
        public int maxCount {
            get {
                return m_maxCount;
            }
            set {
                m_maxCount = value;
            }
        }

        
        [BsonElement(IS_COUNT_LIMIT)]
        [Member(16)]
        public bool isCountLimit {
            get {
                return m_isCountLimit;
            }
            set {
                m_isCountLimit = value;
            }
        }

        
        [BsonElement(IS_TIME_LIMIT)]
        [Member(17)]
        public bool isTimeLimit {
            get {
                return m_isTimeLimit;
            }
            set {
                m_isTimeLimit = value;
            }
        }

        public int x {
            get {
                return position % MAX_COLUMNS_PER_PAGE;
            }
        }

        public int y {
            get {
                return position / MAX_COLUMNS_PER_PAGE;
            }
        }
    }
}
