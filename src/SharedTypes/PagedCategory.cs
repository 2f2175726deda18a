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
    public class PagedCategory
    {
        [BsonIgnore]
        public const string GOODS_CATEGORY = "goodsCategory";
        
        [BsonIgnore]
        public const string PAGE_NUMBERS = "pageNumbers";

        [BsonIgnore]
        public const string IMAGE_LINK_ID = "imageLinkId";
        
        private Dictionary<string, string> m_goodsCategory;
        private List<int> m_pageNumbers;
        private string m_imageLinkId;
        
        public PagedCategory()
        {
            m_goodsCategory = new Dictionary<string, string>();
            m_pageNumbers =  new List<int>();
        }

        [BsonElement(GOODS_CATEGORY)]
        [Member(0)]
        public Dictionary<string, string> goodsCategory {
            get {
                return m_goodsCategory;
            }
            set {
                m_goodsCategory = value;
            }
        }
        
        [BsonElement(PAGE_NUMBERS)]
        [Member(1)]
        public List<int> pageNumbers {
            get {
                return m_pageNumbers;
            }
            set {
                m_pageNumbers = value;
            }
        }

        [BsonElement(IMAGE_LINK_ID)]
        [Member(3)]
        public string imageLinkId {
            get {
                return m_imageLinkId;
            }
            set {
                m_imageLinkId = value;
            }
        }
    }
}
