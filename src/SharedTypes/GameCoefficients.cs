using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// Multipliers the server sets on rewards and drops. Instance holds the ones in force; a new
    /// GameCoefficients multiplies by 1, changing nothing.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class GameCoefficients : IVersioned
    {
        private static GameCoefficients s_instance = new GameCoefficients();

        public static GameCoefficients Instance
        {
            get { return s_instance; }
            set { s_instance = value; }
        }

        public GameCoefficients()
        {
            EtherDropZone = 1f;
            EtherDropBoss = 1f;
            EtherDropQuest = 1f;
            UnitRareDropProbability = 1f;
            BattleGoldBaseReward = 1f;
            BattleGoldStreakReward = 1f;
            AgressorPortalResource = 1f;
        }

        [Member(0)]
        [BsonElement("revision")]
        public int Revision { get; set; }

        [Member(1)]
        [BsonElement("ts")]
        public long Ts { get; set; }

        [Member(2)]
        [BsonElement("etherDropZone")]
        public float EtherDropZone { get; set; }

        [Member(3)]
        [BsonElement("etherDropBoss")]
        public float EtherDropBoss { get; set; }

        [Member(4)]
        [BsonElement("etherDropQuest")]
        public float EtherDropQuest { get; set; }

        [Member(5)]
        [BsonElement("unitRareDropProbability")]
        public float UnitRareDropProbability { get; set; }

        [Member(6)]
        [BsonElement("battleGoldBaseReward")]
        public float BattleGoldBaseReward { get; set; }

        [Member(7)]
        [BsonElement("battleGoldStreakReward")]
        public float BattleGoldStreakReward { get; set; }

        [Member(8)]
        [BsonElement("agressorPortalResource")]
        public float AgressorPortalResource { get; set; }

        /// <summary>
        /// Seconds, from when they arrive, that these coefficients hold while the game is offline.
        /// </summary>
        [Member(9)]
        [BsonElement("offlineTimeRemaining")]
        public int OfflineTimeRemaining { get; set; }

        /// <summary>
        /// Unix time at which the offline hold ends; set by the client on arrival and saved with
        /// the local copy.
        /// </summary>
        [Member(10)]
        [BsonIgnore]
        public int OfflineEndTime { get; set; }
    }
}
