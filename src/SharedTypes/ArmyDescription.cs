using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// A player's army as others meet it in PvP: who leads it and the units of its deck.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ArmyDescription
    {
        public ArmyDescription()
        {
            armyName = string.Empty;
            deck = new List<UnitInstance>();
        }

        /// <summary>
        /// The owner's client id.
        /// </summary>
        [Member(0)]
        [BsonElement("armyId")]
        public uint armyId { get; set; }

        [Member(1)]
        [BsonElement("armyName")]
        public string armyName { get; set; }

        /// <summary>
        /// The owner's avatar.
        /// </summary>
        [Member(2)]
        [BsonElement("armyIcon")]
        public string armyIcon { get; set; }

        /// <summary>
        /// The owner's Facebook id, when the account is connected.
        /// </summary>
        [Member(3)]
        [BsonElement("fbid")]
        public string fbid { get; set; }

        [Member(4)]
        [BsonElement("deck")]
        public List<UnitInstance> deck { get; set; }
    }
}
