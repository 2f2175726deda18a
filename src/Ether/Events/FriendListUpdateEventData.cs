using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The friend list arrived; Count is its length.
    /// </summary>
    public class FriendListUpdateEventData : EventObjectBase
    {
        public int Count;

        public FriendListUpdateEventData(int Count)
        {
            this.Count = Count;
        }
    }
}
