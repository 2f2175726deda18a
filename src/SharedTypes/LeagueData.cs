/*
 * Bundles the league list and per-language texts with a Revision and Ts. Each text dictionary maps
 * a language key to its text. The class is read from BSON by element name and from Spark by Member
 * number.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The arena's leagues, with the arena banner's image and tooltip, and the timer and status
    /// texts of the leaderboard and the enemy list, each by language key.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class LeagueData : IVersioned
    {
        public LeagueData()
        {
            // Every collection starts empty, so a reader lacking one yields an empty list or
            // dictionary; imageLinkId has no default and stays null. A Spark stream holding a null
            // collection still overwrites this with null.
            leagues = new List<LeagueInfo>();
            arenaBannerTooltip = new Dictionary<string, string>();
            leaderboardTooltip = new Dictionary<string, string>();
            leaderboardTimerTooltip = new Dictionary<string, string>();
            enemyListTooltip = new Dictionary<string, string>();
            allEnemiesDefeatedTooltip = new Dictionary<string, string>();
        }

        [Member(0)]
        [BsonElement("leagues")]
        public List<LeagueInfo> leagues { get; set; }

        [Member(1)]
        [BsonElement("imageLinkId")]
        public string imageLinkId { get; set; }

        [Member(2)]
        [BsonElement("arenaBannerTooltip")]
        public Dictionary<string, string> arenaBannerTooltip { get; set; }

        [Member(3)]
        [BsonElement("revision")]
        public int Revision { get; set; }

        [Member(4)]
        [BsonElement("ts")]
        public long Ts { get; set; }

        /// <summary>
        /// Numbers 5 to 8 follow Revision and Ts. A reused number would make old streams fill the
        /// wrong dictionary, so new texts need numbers from 9 on.
        /// </summary>
        [Member(5)]
        [BsonElement("leaderboardTooltip")]
        public Dictionary<string, string> leaderboardTooltip { get; set; }

        [Member(6)]
        [BsonElement("leaderboardTimerTooltip")]
        public Dictionary<string, string> leaderboardTimerTooltip { get; set; }

        [Member(7)]
        [BsonElement("enemyListTooltip")]
        public Dictionary<string, string> enemyListTooltip { get; set; }

        [Member(8)]
        [BsonElement("allEnemiesDefeatedTooltip")]
        public Dictionary<string, string> allEnemiesDefeatedTooltip { get; set; }
    }
}
