using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// A reward, the goods goodsId, for inviting count friends through Facebook; the player takes
    /// each one once.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class FBInvitesReward
    {
        [BsonId]
        [Member(0)]
        public int id { get; set; }

        /// <summary>
        /// Successful invites needed for the reward.
        /// </summary>
        [Member(1)]
        [BsonElement("count")]
        public int count { get; set; }

        [Member(2)]
        [BsonElement("imageLinkId")]
        public string imageLinkId { get; set; }

        /// <summary>
        /// The goods package granted with the reward.
        /// </summary>
        [Member(3)]
        [BsonElement("goodsId")]
        public int goodsId { get; set; }
    }
}
