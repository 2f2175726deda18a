/*
 * Wraps the full offer list with a Revision and Ts, readable from BSON by element name or from
 * Spark by Member number.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// Every offer the server has, under one revision.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class OfferBundle : IVersioned
    {
        public OfferBundle()
        {
            // Starts as an empty list, so input lacking offersList yields no offers rather than
            // null.
            offersList = new List<OfferPackage>();
        }

        [Member(0)]
        [BsonElement("offersList")]
        public List<OfferPackage> offersList { get; set; }

        [Member(1)]
        [BsonElement("revision")]
        public int Revision { get; set; }

        [Member(2)]
        [BsonElement("ts")]
        public long Ts { get; set; }
    }
}
