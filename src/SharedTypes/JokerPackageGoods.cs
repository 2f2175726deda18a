/*
 * Unpacking raises the player's JOKER resource by jokerCount, calling OnGet first and
 * OnUnpackComplete last. Either hook may be null and is then skipped.
 */
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// Reward adding jokerCount jokers, the JOKER resource.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class JokerPackageGoods : ITrackable, IGoods
    {
        [BsonIgnore]
        public const string JOKER_COUNT = "jokerCount";

        private int m_jokerCount;

        public JokerPackageGoods()
        {
            m_jokerCount = 0;
        }

        [BsonElement(JOKER_COUNT)]
        [Member(0)]
        public int jokerCount
        {
            get { return m_jokerCount; }
            set { m_jokerCount = value; }
        }

        /// <summary>
        /// Excluded from both BSON and Spark, so an instance that has been read always starts
        /// false.
        /// </summary>
        [BsonIgnore]
        public bool autoCollected { get; set; }

        /// <summary>
        /// The copy carries jokerCount only, not the hooks or autoCollected.
        /// </summary>
        public IGoods DeepCopy()
        {
            JokerPackageGoods deepCopy = new JokerPackageGoods();

            deepCopy.jokerCount = jokerCount;

            return deepCopy;
        }

        public string Track(object changedObj)
        {
            string info = string.Empty;
            // Throws InvalidCastException when changedObj is not a JokerPackageGoods. The result
            // is empty unless the counts differ.
            JokerPackageGoods changed = (JokerPackageGoods)changedObj;
            if (jokerCount != changed.jokerCount)
            {
                info += string.Format("jokerCount: {0} -> {1}\n", jokerCount, changed.jokerCount);
            }

            return info;
        }

        public bool Check()
        {
            return true;
        }

        /// <summary>
        /// Nothing is checked first: a negative jokerCount is passed to IncrResource as it is.
        /// </summary>
        public void Unpack()
        {
            if (OnGet != null)
                OnGet();

            UserData.Stats.IncrResource(UserResource.JOKER, jokerCount);

            if (OnUnpackComplete != null)
                OnUnpackComplete();
        }

        public System.Action OnUnpackComplete { get; set; }

        public System.Action OnGet { get; set; }
    }
}
