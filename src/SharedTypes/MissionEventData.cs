using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// One event of a GameEventData: its mission and the conditions under which the player may
    /// play it. Times are unix seconds; the levels bound the player's deck effect.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class MissionEventData
    {
        public MissionEventData()
        {
            platforms = SupportedPlatform.OTHER;
        }

        [BsonId]
        [Member(0)]
        public int eventId { get; set; }

        [Member(1)]
        [BsonElement("missionId")]
        public int missionId { get; set; }

        [Member(2)]
        [BsonElement("startTime")]
        public int startTime { get; set; }

        [Member(3)]
        [BsonElement("endTime")]
        public int endTime { get; set; }

        /// <summary>
        /// An infinite event ignores startTime and endTime.
        /// </summary>
        [Member(4)]
        [BsonElement("isInfinite")]
        public bool isInfinite { get; set; }

        [Member(5)]
        [BsonElement("minLvl")]
        public int minLvl { get; set; }

        [Member(6)]
        [BsonElement("maxLvl")]
        public int maxLvl { get; set; }

        [Member(7)]
        [BsonElement("minUnlockedMission")]
        public int minUnlockedMission { get; set; }

        [Member(8)]
        [BsonElement("maxUnlockedMission")]
        public int maxUnlockedMission { get; set; }

        /// <summary>
        /// A repeatable event stays open after the player completes it.
        /// </summary>
        [Member(9)]
        [BsonElement("repeatable")]
        public bool repeatable { get; set; }

        [Member(10)]
        [BsonElement("archived")]
        public bool archived { get; set; }

        [Member(11)]
        [BsonElement("imageLinkId")]
        public string imageLinkId { get; set; }

        [Member(12)]
        [BsonElement("platforms")]
        public SupportedPlatform platforms { get; set; }
    }
}
