using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The server's settings for asking the player to rate the game.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class OfferRateUs : IVersioned
    {
        /// <summary>
        /// The first mission after which the request may be shown.
        /// </summary>
        [Member(0)]
        [BsonElement("minMissionId")]
        public int minMissionId { get; set; }

        [Member(1)]
        [BsonElement("cooldown")]
        public int cooldown { get; set; }

        [Member(2)]
        [BsonElement("imgAndroidLinkId")]
        public string imgAndroidLinkId { get; set; }

        [Member(3)]
        [BsonElement("revision")]
        public int Revision { get; set; }

        [Member(4)]
        [BsonElement("ts")]
        public long Ts { get; set; }
    }
}
