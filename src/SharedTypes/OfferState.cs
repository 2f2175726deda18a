/*
 * Saved per-offer record held in the player's stats, with the slot, cooldown, purchase and prompt
 * counts, and the mission range in which the offer applies. It maps to MongoDB BSON under the
 * short element names in the constants and to Spark member tags 1 to 7. Instances come from create
 * and are refreshed from server packages by updateParams; the counters survive those refreshes.
 */
using MongoDB.Bson.Serialization.Attributes;


namespace SharedTypes
{
    [BsonIgnoreExtraElements]
    public class OfferState
    {
        [BsonIgnore]
        public const string OFFER_ID = "id";

        [BsonIgnore]
        public const string SLOT_TYPE = "type";

        [BsonIgnore]
        public const string COOLDOWN_VALUE = "cdown";

        [BsonIgnore]
        public const string PURCHASED_COUNT = "purchased";

        [BsonIgnore]
        public const string PROMPTED_COUNT = "prompted";

        [BsonIgnore]
        public const string MIN_MISSION_ID = "minMisId";

        [BsonIgnore]
        public const string MAX_MISSION_ID = "maxMisId";

        [BsonElement(OFFER_ID)]
        [Spark.Member((ushort)1)]
        public int offerId { get { return this._offerId; } set { this._offerId = value; } }
        private int _offerId;

        [BsonElement(SLOT_TYPE)]
        [Spark.Member((ushort)2)]
        public OfferSlots slotType { get { return this._slotType; } set { this._slotType = value; } }
        private OfferSlots _slotType;

        [BsonElement(COOLDOWN_VALUE)]
        [Spark.Member((ushort)3)]
        public int cooldownValue { get { return this._cooldownValue; } set { this._cooldownValue = value; } }
        private int _cooldownValue;

        [BsonElement(PURCHASED_COUNT)]
        [Spark.Member((ushort)4)]
        public int purchasedCount { get { return this._purchasedCount; } set { this._purchasedCount = value; } }
        private int _purchasedCount;

        [BsonElement(PROMPTED_COUNT)]
        [Spark.Member((ushort)5)]
        public int promptedCount { get { return this._promptedCount; } set { this._promptedCount = value; } }
        private int _promptedCount;

        [BsonElement(MIN_MISSION_ID)]
        [Spark.Member((ushort)6)]
        public int minMissionId { get { return this._minMissionId; } set { this._minMissionId = value; } }
        /// <summary>
        /// Stays -1 until updateParams copies a range from an offer package; create leaves both
        /// bounds at -1.
        /// </summary>
        private int _minMissionId = -1;

        [BsonElement(MAX_MISSION_ID)]
        [Spark.Member((ushort)7)]
        public int maxMissionId { get { return this._maxMissionId; } set { this._maxMissionId = value; } }
        private int _maxMissionId = -1;

        /// <summary>
        /// Copies only when the package id matches; a mismatched package returns false and changes
        /// nothing. Cooldown, purchase and prompt counts are never touched here.
        /// </summary>
        public bool updateParams(OfferPackage offerPackage)
        {
            if (offerId != offerPackage.id)
                return false;

            this.slotType = offerPackage.slot;
            this.minMissionId = offerPackage.minUnlockedId;
            this.maxMissionId = offerPackage.maxUnlockedId;

            return true;
        }

        /// <summary>
        /// Zeroes the counters explicitly; slotType keeps its default enum value and both mission
        /// bounds stay -1.
        /// </summary>
        public static OfferState create(int offerId)
        {
            OfferState state = new OfferState() {
                offerId = offerId, 
                promptedCount = 0, 
                purchasedCount = 0, 
                cooldownValue = 0
            };
            return state;
        }
    }
}
