using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// A friend sent the receiver a gift.
    /// </summary>
    public class FriendGiftEventMessage
    {
        public FriendGiftEventMessage(FriendInfoShort senderInfo)
        {
            SenderInfo = senderInfo;
        }

        [Member(0)]
        public FriendInfoShort SenderInfo { get; set; }
    }
}
