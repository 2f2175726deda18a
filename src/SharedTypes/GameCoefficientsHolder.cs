using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The server's document that holds the coefficients in force.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class GameCoefficientsHolder
    {
        [Member(0)]
        [BsonElement("coefficients")]
        public GameCoefficients coefficients { get; set; }
    }
}
