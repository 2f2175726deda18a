using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// Asks the server to restore an iOS purchase from its receipt.
    /// </summary>
    public class RestoreIOSPurchaseMessageRequest
    {
        [Member(0)]
        public string JSONreceipt { get; set; }

        [Member(1)]
        public string shopId { get; set; }

        [Member(2)]
        public AppStoreType type { get; set; }
    }
}
