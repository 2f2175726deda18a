using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The arena's leagues, with the arena banner's image and tooltip by language key.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class LeagueData : IVersioned
    {
        public LeagueData()
        {
            leagues = new List<LeagueInfo>();
            arenaBannerTooltip = new Dictionary<string, string>();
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
    }
}
