using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// A friend request the player sent that is not yet answered: to whom, and the name it was
    /// sent under.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class PendingRequestInfo
    {
        [Member(0)]
        [BsonElement("id")]
        public uint id { get; set; }

        [Member(1)]
        [BsonElement("name")]
        public string name { get; set; }
    }
}
