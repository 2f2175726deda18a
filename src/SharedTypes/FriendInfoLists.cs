using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The player's friends as the server keeps them: the friends, the friend requests sent and
    /// not answered yet, and what gifts may still be sent today.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class FriendInfoLists
    {
        public FriendInfoLists()
        {
            friendList = new List<FriendInfo>();
            PendingRequests = new List<PendingRequestInfo>();
            Restrictions = new GiftRestrictions();
        }

        [Member(0)]
        [BsonElement("friendList")]
        public List<FriendInfo> friendList { get; set; }

        [Member(1)]
        [BsonElement("pendingRequests")]
        public List<PendingRequestInfo> PendingRequests { get; set; }

        [Member(2)]
        [BsonElement("restrictions")]
        public GiftRestrictions Restrictions { get; set; }
    }

    /// <summary>
    /// A friend request the player sent: to whom, and under which name.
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

    /// <summary>
    /// Gifts sent in the current day: how many and to whom, until TimeStamp (Unix time), the end
    /// of that day.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class GiftRestrictions
    {
        public const int SECONDS_IN_DAY = 24 * 60 * 60;

        public GiftRestrictions()
        {
            GiftedFriends = new List<uint>();
        }

        [Member(0)]
        [BsonElement("timeStamp")]
        public int TimeStamp { get; set; }

        [Member(1)]
        [BsonElement("giftCounter")]
        public int GiftCounter { get; set; }

        [Member(2)]
        [BsonElement("giftedFriends")]
        public List<uint> GiftedFriends { get; set; }

        /// <summary>
        /// Starts a new day: no gift sent yet, until the end of today.
        /// </summary>
        public void Reset()
        {
            GiftCounter = 0;
            GiftedFriends.Clear();
            TimeStamp = (TimeManager.getUnixTime() / SECONDS_IN_DAY + 1) * SECONDS_IN_DAY;
        }
    }
}
