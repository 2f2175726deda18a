using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// A friend in the friend list: who they are, how far they got and their deck.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class FriendInfo : FriendInfoShort
    {
        public FriendInfo()
        {
            deck = new List<UnitInstance>();
        }

        [Member(3)]
        [BsonElement("maxUnlockedMissionId")]
        public int MaxUnlockedMissionId { get; set; }

        [Member(4)]
        [BsonElement("deck")]
        public List<UnitInstance> deck { get; set; }
    }
}
