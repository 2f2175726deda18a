using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// A player asks to become the receiver's friend.
    /// </summary>
    public class FriendInvaiteEventMessage
    {
        public FriendInvaiteEventMessage(FriendInfoShort senderInfo)
        {
            SenderInfo = senderInfo;
        }

        [Member(0)]
        public FriendInfoShort SenderInfo { get; set; }
    }
}
