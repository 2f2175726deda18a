using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// A special offer as the server configures it: the slot it shows in, the missions it is
    /// open for, how often and how many times it may be taken, its texts by language key, the
    /// goods it sells and its image.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class OfferPackage
    {
        public OfferPackage()
        {
            name = new Dictionary<string, string>();
            desc = new Dictionary<string, string>();
            platforms = SupportedPlatform.OTHER;
        }

        [BsonId]
        [Member(0)]
        public int id { get; set; }

        [Member(1)]
        [BsonElement("slot")]
        public OfferSlots slot { get; set; }

        [Member(2)]
        [BsonElement("minUnlockedId")]
        public int minUnlockedId { get; set; }

        [Member(3)]
        [BsonElement("maxUnlockedId")]
        public int maxUnlockedId { get; set; }

        /// <summary>
        /// The wait before the offer is shown again.
        /// </summary>
        [Member(4)]
        [BsonElement("cooldown")]
        public int cooldown { get; set; }

        /// <summary>
        /// How many times the offer may be bought.
        /// </summary>
        [Member(5)]
        [BsonElement("limit")]
        public int limit { get; set; }

        /// <summary>
        /// Unix time at which the offer ends.
        /// </summary>
        [Member(6)]
        [BsonElement("maxTime")]
        public int maxTime { get; set; }

        /// <summary>
        /// An offer that only informs and sells nothing.
        /// </summary>
        [Member(7)]
        [BsonElement("isInfo")]
        public bool isInfo { get; set; }

        [Member(8)]
        [BsonElement("name")]
        public Dictionary<string, string> name { get; set; }

        [Member(9)]
        [BsonElement("desc")]
        public Dictionary<string, string> desc { get; set; }

        [Member(10)]
        [BsonElement("platforms")]
        public SupportedPlatform platforms { get; set; }

        /// <summary>
        /// The goods package the offer sells.
        /// </summary>
        [Member(11)]
        [BsonElement("goodsId")]
        public int goodsId { get; set; }

        [Member(12)]
        [BsonElement("imageLinkId")]
        public string imageLinkId { get; set; }
    }
}
