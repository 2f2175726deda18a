using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// How far the player's event exchange with the server got: the highest inbox id received
    /// and the number of events sent.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class InboxCounters
    {
        [Member(0)]
        [BsonElement("received")]
        public uint Received { get; set; }

        [Member(1)]
        [BsonElement("sent")]
        public uint Sent { get; set; }
    }
}
