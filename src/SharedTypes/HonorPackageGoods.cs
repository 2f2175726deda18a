/*
 * A goods item whose Unpack raises the player's FRIENDS_POINTS resource by honorCount, with hooks
 * fired around it. Track and DeepCopy let callers compare and duplicate it.
 */
using MongoDB.Bson.Serialization.Attributes;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// Reward adding honorCount honor, kept as the FRIENDS_POINTS resource.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class HonorPackageGoods : ITrackable, IGoods
    {
        [BsonIgnore]
        public const string HONOR_COUNT = "honorCount";

        private int m_honorCount;

        public HonorPackageGoods()
        {
            m_honorCount = 0;
        }

        [BsonElement(HONOR_COUNT)]
        [Member(0)]
        public int honorCount
        {
            get { return m_honorCount; }
            set { m_honorCount = value; }
        }

        /// <summary>
        /// Has BsonIgnore and no Member number, so it is never stored or sent and reads back false.
        /// </summary>
        [BsonIgnore]
        public bool autoCollected { get; set; }

        /// <summary>
        /// Only honorCount is copied; autoCollected and both hooks stay unset on the copy.
        /// </summary>
        public IGoods DeepCopy()
        {
            HonorPackageGoods deepCopy = new HonorPackageGoods();

            deepCopy.honorCount = honorCount;

            return deepCopy;
        }

        public string Track(object changedObj)
        {
            string info = string.Empty;
            HonorPackageGoods changed = (HonorPackageGoods)changedObj;
            if (honorCount != changed.honorCount)
            {
                // With 5 here and 8 in changed, this yields "honorCount: 5 -> 8" and a newline;
                // equal counts leave an empty string.
                info += string.Format("honorCount: {0} -> {1}\n", honorCount, changed.honorCount);
            }

            return info;
        }

        public bool Check()
        {
            return true;
        }

        public void Unpack()
        {
            if (OnGet != null)
                OnGet();

            UserData.Stats.IncrResource(UserResource.FRIENDS_POINTS, honorCount);

            if (OnUnpackComplete != null)
                OnUnpackComplete();
        }

        public System.Action OnUnpackComplete { get; set; }

        public System.Action OnGet { get; set; }
    }
}
