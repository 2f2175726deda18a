using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// One arena league: its name by language key, image, the PvP points a victory in it gives
    /// and the rewards at the end of a season.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class LeagueInfo
    {
        public LeagueInfo()
        {
            name = new Dictionary<string, string>();
            leagueRewards = new List<LeagueReward>();
        }

        [BsonId]
        [Member(0)]
        public int Id { get; set; }

        [Member(1)]
        [BsonElement("name")]
        public Dictionary<string, string> name { get; set; }

        [Member(2)]
        [BsonElement("imageLinkId")]
        public string imageLinkId { get; set; }

        [Member(3)]
        [BsonElement("pvpPoints")]
        public int pvpPoints { get; set; }

        [Member(4)]
        [BsonElement("leagueRewards")]
        public List<LeagueReward> leagueRewards { get; set; }
    }
}
