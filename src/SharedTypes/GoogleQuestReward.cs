/*
 * Pairs a quest identifier with a goods id and an image link id, stored the same way in BSON and
 * Spark.
 */
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The goods given for completing one Google Play quest.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class GoogleQuestReward
    {
        public GoogleQuestReward()
        {
            // A reader lacking questId or goodsIdReward leaves these starting values in place;
            // imageLinkId starts null.
            questId = string.Empty;
            goodsIdReward = -1;
        }

        [Member(0)]
        [BsonElement("questId")]
        public string questId { get; set; }

        [Member(1)]
        [BsonElement("goodsIdReward")]
        public int goodsIdReward { get; set; }

        [Member(2)]
        [BsonElement("imageLinkId")]
        public string imageLinkId { get; set; }
    }
}
