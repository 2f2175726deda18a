/*
 * Holds one game event record as stored in MongoDB: an integer id mapped to the document _id, a
 * revision, a list of mission episodes and a ts value, each also tagged with a Member index.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// Fields in a stored document that have no matching property are skipped on deserialization
    /// instead of failing it.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class GameEventData : IVersioned
    {
        [BsonIgnore]
        public const string EVENT_ID = "_id";
        [BsonIgnore]
        public const string REVISION = "revision";
        [BsonIgnore]
        public const string GAME_EPISODES = "gameEpisodes";
        [BsonIgnore]
        public const string TS = "ts";

        #region Constructors
        /// <summary>
        /// Starts at revision 0 with an empty, non-null episode list; the id and ts keep their
        /// default 0.
        /// </summary>
        public GameEventData()   
        {
            m_revision = 0;
  
            gameEpisodes = new List<MissionEventData>();
        }
        #endregion
  
        private int m_gameEventId;
        /// <summary>
        /// BsonId maps this property to the document's _id, the same name held by EVENT_ID.
        /// </summary>
        [BsonId]
        [Member(0)]
        public int gameEventId
        {
            get { return m_gameEventId; }
            set { m_gameEventId = value; }
        } 

        private int m_revision;
        [BsonElement(REVISION)]
        [Member(1)]
        public int Revision
        {
            get { return m_revision; }
            set { m_revision = value; }
        }
        
        private List<MissionEventData> m_gameEpisodes;
        [BsonElement(GAME_EPISODES)]
        [Member(2)]
        public List<MissionEventData> gameEpisodes
        {
            get { return m_gameEpisodes; }
            set { m_gameEpisodes = value; }
        }
  

        private long m_ts;
        [BsonElement(TS)]
        [Member(3)]
        public long Ts
        {
            get{ return m_ts; }
            set{ m_ts = value; }
        }        
    }  
}
