using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// Where the arena is in time: the season and, within it, the pick of enemies, each with its
    /// number and unix end time.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class PvPArenaInfo
    {
        [Member(0)]
        [BsonElement("seasonNum")]
        public int seasonNum { get; set; }

        [Member(1)]
        [BsonElement("seasonEndTime")]
        public int seasonEndTime { get; set; }

        [Member(2)]
        [BsonElement("pickNum")]
        public int pickNum { get; set; }

        [Member(3)]
        [BsonElement("pickEndTime")]
        public int pickEndTime { get; set; }
    }
}
