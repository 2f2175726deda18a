using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The shop's goods as the server sends them, with the loot and creature tables that fill
    /// their boosters.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class GoodsBundle
    {
        public GoodsBundle()
        {
            goodsList = new List<GoodsPackage>();
            lootTables = new List<LootTable<int>>();
            newCreatureTables = new List<NewCreatureTable>();
        }

        [Member(0)]
        [BsonElement("goodsList")]
        public List<GoodsPackage> goodsList { get; set; }

        /// <summary>
        /// Indexed by a booster's lootTables entries.
        /// </summary>
        [Member(1)]
        [BsonElement("lootTables")]
        public List<LootTable<int>> lootTables { get; set; }

        /// <summary>
        /// Indexed by a booster's uniqueTables entries.
        /// </summary>
        [Member(2)]
        [BsonElement("newCreatureTables")]
        public List<NewCreatureTable> newCreatureTables { get; set; }

        /// <summary>
        /// Goes up when the shop changes in a way the player is told about.
        /// </summary>
        [Member(3)]
        [BsonElement("notificationRevision")]
        public int notificationRevision { get; set; }
    }
}
