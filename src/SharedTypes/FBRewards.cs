/*
 * Holds the Facebook reward set with a Revision and Ts, readable from BSON by element name or from
 * Spark by Member number.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The Facebook rewards: the one for connecting the account and those for invites.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class FBRewards : IVersioned
    {
        public FBRewards()
        {
            // Starts as an empty list, so input lacking invitesRewards gives no null.
            // connectReward has no default and stays null when absent.
            invitesRewards = new List<FBInvitesReward>();
        }

        [Member(0)]
        [BsonElement("connectReward")]
        public FBInvitesReward connectReward { get; set; }

        [Member(1)]
        [BsonElement("invitesRewards")]
        public List<FBInvitesReward> invitesRewards { get; set; }

        [Member(2)]
        [BsonElement("revision")]
        public int Revision { get; set; }

        [Member(3)]
        [BsonElement("ts")]
        public long Ts { get; set; }
    }
}
