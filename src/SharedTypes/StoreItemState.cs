/*
 * Holds the number of units sold for one store item, with both fields mapped by Member indices 0
 * and 1 and by the BSON names itemId and unitsSold; unknown BSON elements are ignored on read.
 */
namespace SharedTypes
{
    using static Spark;
    using MongoDB.Bson.Serialization.Attributes;
  
   

    [MongoDB.Bson.Serialization.Attributes.BsonIgnoreExtraElements()]
    public class StoreItemState
    {
        private int m_storeItemId = 0;
        private int m_unitsSold;

        /// <summary>
        /// These constants hold the same strings as the BsonElement names.
        /// </summary>
        [BsonIgnore()]
        public const string STORE_ITEM_ID = "itemId";
        [BsonIgnore()]
        public const string UNITS_SOLD = "unitsSold";

        #region Constructors

        public StoreItemState() { }

        #endregion // Constructors
        #region Properties
        [Member(0)]
        [BsonElement("itemId")]
        public int storeItemId
        {
            get { return this.m_storeItemId; }
            set { this.m_storeItemId = value; }
        }

        [Member(1)]
        [BsonElement("unitsSold")]
        public int unitsSold
        {
            get { return this.m_unitsSold; }
            set { this.m_unitsSold = value; }
        }
        #endregion
    }
}
