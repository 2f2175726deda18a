using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The player's place in the arena: the arena's times, the player's league, points and
    /// positions in the local and the global leaderboard, and the enemies of the current pick.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class PvPArenaPlayerInfo
    {
        public PvPArenaPlayerInfo()
        {
            enemyList = new EnemyList();
        }

        [Member(0)]
        [BsonElement("arenaInfo")]
        public PvPArenaInfo arenaInfo { get; set; }

        [Member(1)]
        [BsonElement("playerLeagueId")]
        public int playerLeagueId { get; set; }

        [Member(2)]
        [BsonElement("playerLocalPoints")]
        public int playerLocalPoints { get; set; }

        [Member(3)]
        [BsonElement("playerLocalPosition")]
        public int playerLocalPosition { get; set; }

        [Member(4)]
        [BsonElement("playerGlobalPoints")]
        public int playerGlobalPoints { get; set; }

        [Member(5)]
        [BsonElement("playerGlobalPosition")]
        public int playerGlobalPosition { get; set; }

        [Member(6)]
        [BsonElement("enemyList")]
        public EnemyList enemyList { get; set; }

        /// <summary>
        /// The division of the league the player is matched in, counted from 0.
        /// </summary>
        [Member(7)]
        [BsonElement("playerDivisionId")]
        public int playerDivisionId { get; set; }

        /// <summary>
        /// The armies the player may attack in this pick; revision tells the server which list the
        /// client has.
        /// </summary>
        [BsonIgnoreExtraElements]
        public class EnemyList
        {
            public EnemyList()
            {
                list = new List<ArmyDescription>();
            }

            [Member(0)]
            [BsonElement("revision")]
            public int revision { get; set; }

            [Member(1)]
            [BsonElement("list")]
            public List<ArmyDescription> list { get; set; }
        }
    }
}
