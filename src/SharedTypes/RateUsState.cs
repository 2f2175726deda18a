/*
 * Persisted rate-us progress: the server's minimum mission id and cooldown plus local counters and
 * flags. Each value is mapped to a short BSON element name and a numbered Member attribute.
 * setParams copies the two server values, and correctConditions reports whether both are usable.
 * OfferRateUsRequestLogicTask reads and updates these fields while deciding when to prompt.
 */
using static Spark;
using MongoDB.Bson.Serialization.Attributes;

namespace SharedTypes
{
    public class RateUsState
    {
        /// <summary>
        /// Marks an unset value; the cooldown and minimum mission id start at it, so
        /// correctConditions is false until setParams runs.
        /// </summary>
        public const int INVALID_ID = -1;

        [BsonIgnore]
        public const string _ID = "id";

        [BsonIgnore]
        public const string COOLDOWN_VALUE = "cdown";

        [BsonIgnore]
        public const string PROMPTED_COUNT = "prompted";

        [BsonIgnore]
        public const string MIN_MISSION_ID = "minMisId";

        [BsonIgnore]
        public const string _ACTIVE = "active";

        [BsonIgnore]
        public const string _MISSION_CHECK = "mission_check";

        [BsonIgnore]
        public const string _STARTED = "started";

        private int _Id;
        private int _cooldownValue = INVALID_ID;
        private int _promptedCount;
        private int _minMissionId = INVALID_ID;
        /// <summary>
        /// Active by default; a false value makes every check refuse to prompt.
        /// </summary>
        private bool _active = true;
        private bool _missionCheck = false;
        private bool _started = false;


        [Member(0), BsonElement(_ID)]
        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        [Member(1), BsonElement(COOLDOWN_VALUE)]
        public int cooldownValue
        {
            get { return _cooldownValue; }
            set { _cooldownValue = value; }
        }

        [Member(2), BsonElement(PROMPTED_COUNT)]
        public int promptedCount
        {
            get { return _promptedCount; }
            set { _promptedCount = value; }
        }

        [Member(3), BsonElement(MIN_MISSION_ID)]
        public int minMissionId
        {
            get { return _minMissionId; }
            set { _minMissionId = value; }
        }

        [Member(5), BsonElement(_ACTIVE)]
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        [Member(6), BsonElement(_MISSION_CHECK)]
        public bool missionCheck
        {
            get { return _missionCheck; }
            set { _missionCheck = value; }
        }

        [Member(7), BsonElement(_STARTED)]
        public bool started
        {
            get { return _started; }
            set { _started = value; }
        }

        /// <summary>
        /// Example: minMissionId 5 with cooldown 0 passes, and cooldown -1 fails; minMissionId is
        /// compared only with -1, so any other value passes.
        /// </summary>
        public bool correctConditions()
        {
            if (minMissionId == INVALID_ID)
                return false;

            if (cooldownValue < 0)
                return false;

            return true;
        }

        /// <summary>
        /// Dereferences offerRateUs, and leaves the prompt count and flags untouched.
        /// </summary>
        public void setParams(OfferRateUs offerRateUs)
        {
            minMissionId = offerRateUs.minMissionId;
            cooldownValue = offerRateUs.cooldown;
        }
    }
}
