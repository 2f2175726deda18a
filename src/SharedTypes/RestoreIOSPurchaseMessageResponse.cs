using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The server restored the iOS purchase of the product shopId.
    /// </summary>
    public class RestoreIOSPurchaseMessageResponse
    {
        [Member(0)]
        public string shopId { get; set; }

        [Member(1)]
        public int timeStamp { get; set; }
    }
}
