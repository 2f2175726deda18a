using MongoDB.Bson.Serialization.Attributes;

namespace SharedTypes
{
    /// <summary>
    /// The server's document that holds the coefficients in force. Nothing asks the server for it,
    /// so it stands only as the type of GameCoefficientsServiceProxy's reply.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class GameCoefficientsHolder
    {
    }
}
