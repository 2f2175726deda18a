using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    [BsonIgnoreExtraElements]
#if SERVER_LOGIC
    [BsonDiscriminator(Required = true)]
#endif
    public class StoreLayout : ITrackable, IVersioned
    {
        [BsonIgnore]
        public const string STORE_LAYOUT_ID = "storeLayoutId";

        [BsonIgnore]
        public const string PAGED_CATEGORIES = "pagedCategories";
        
        [BsonIgnore]
        public const string PAGE_LAYOUTS = "pageLayouts";
        
        [BsonIgnore]
        public const string REVISION = "revision";

        [BsonIgnore]
        public const string TS = "ts";

        private int m_storeLayoutId;
        private List<PagedCategory> m_pagedCategories;
        private List<PageLayout> m_pageLayouts;
        private int m_revision;
        private long m_ts;

        public StoreLayout() {
            m_pagedCategories = new List<PagedCategory>();
            m_pageLayouts = new List<PageLayout>();
            m_revision = 0;
        }

        [BsonId]
        [Member(0)]
        public int storeLayoutId {
            get {
                return m_storeLayoutId;
            }
            set {
                m_storeLayoutId = value;
            }
        }

        [BsonElement(PAGED_CATEGORIES)]
        [Member(1)]
        public List<PagedCategory> pagedCategories {
            get {
                return m_pagedCategories;
            }
            set {
                m_pagedCategories = value;
            }
        }
        
        [BsonElement(PAGE_LAYOUTS)]
        [Member(2)]
        public List<PageLayout> pageLayouts {
            get {
                return m_pageLayouts;
            }
            set {
                m_pageLayouts = value;
            }
        }

        [BsonElement(REVISION)]
        [Member(3)]
        public int Revision
        {
            get
            {
                return m_revision;
            }
            set
            {
                m_revision = value;
            }
        }

        [BsonElement(TS)]
        [Member(4)]
        public long Ts
        {
            get
            {
                return m_ts;
            }
            set
            {
                m_ts = value;
            }
        }

        public StorePlaceHolder mainPlaceholder
        {
            get {
                return null;
            }
        }

        public string Track(object original) {
            throw new NotImplementedException();
        }


        public PagedCategory GetPagedCategory(int pageNumber) {
            return m_pagedCategories.FirstOrDefault(x => x.pageNumbers.Contains(pageNumber));
        }
    }
}
