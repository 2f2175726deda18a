/*
 * Holds the Google quests rewards bundle in its stored form: a list of quest rewards plus a
 * revision and a timestamp, with the revision used to check whether the bundle is current.
 */
using System.Collections.Generic;

using MongoDB.Bson.Serialization.Attributes;
using static Spark;
namespace SharedTypes
{
    [BsonIgnoreExtraElements]
    public class GoogleRewards : IVersioned
    {
        /// <summary>
        /// Starts with an empty reward list and Revision -1, so a bundle that is never filled
        /// carries -1 when its revision is validated.
        /// </summary>
        public GoogleRewards()
        {
            QuestsRewards = new List<GoogleQuestReward>();
            Revision = -1;
            id = 0;
        }
        [BsonIgnore]
        public const string ID = "_id";
        private int m_id;
        /// <summary>
        /// id is the document _id but, unlike the other three properties, has no Member attribute.
        /// </summary>
        [BsonId]
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        [BsonIgnore]
        public const string QUESTS_REWARDS = "questsRewards";

        private List<GoogleQuestReward> m_questsRewards;

        [Member(1)]
        [BsonElement("questsRewards")]
        public List<GoogleQuestReward> QuestsRewards
        {
            get { return m_questsRewards; }
            set { m_questsRewards = value; }
        }

        [BsonIgnore]
        public const string REVISION = "revision";

        private int m_revision;
        [BsonElement("revision")]
        [Member(2)]
        public int Revision
        {
            get { return m_revision; }
            set { m_revision = value; }
        }

        [BsonIgnore]
        public const string TS = "ts";

        private long m_ts;

        [Member(3)]
        [BsonElement("ts")]
        public long Ts
        {
            get { return m_ts; }
            set { m_ts = value; }
        }
    }
}
