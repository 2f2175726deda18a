using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The unit with collectionId was sold.
    /// </summary>
    public class UnitSoldEventData : EventObjectBase
    {
        public int collectionId;

        public UnitSoldEventData(int collectionId)
        {
            this.collectionId = collectionId;
        }
    }
}
