using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// Who a player is to the others: id, name and avatar. Sent with friend invites and gifts.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class FriendInfoShort
    {
        [Member(0)]
        [BsonElement("friend_Id")]
        public uint friend_Id { get; set; }

        [Member(1)]
        [BsonElement("name")]
        public string name { get; set; }

        [Member(2)]
        [BsonElement("avatar")]
        public string avatar { get; set; }
    }
}
