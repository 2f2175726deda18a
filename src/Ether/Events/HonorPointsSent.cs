using Logic;
using SharedTypes;

namespace Ether.Events
{
    /// <summary>
    /// Amount honor points went to a friend as a gift.
    /// </summary>
    public class HonorPointsSent : EventObjectBase
    {
        public int Amount;
        public FriendInfo friendInfo;

        public HonorPointsSent(int Amount, FriendInfo friendInfo)
        {
            this.Amount = Amount;
            this.friendInfo = friendInfo;
        }
    }
}
