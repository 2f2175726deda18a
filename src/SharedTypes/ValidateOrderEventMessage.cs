using System.Collections.Generic;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// Asks the server to check a purchase's receipt; the packages are the goods it gave.
    /// </summary>
    public class ValidateOrderEventMessage
    {
        public ValidateOrderEventMessage()
        {
            packages = new List<GoodsPackage>();
        }

        [Member(0)]
        public string JSONreceipt { get; set; }

        [Member(1)]
        public PurchaseSource purchaseSource { get; set; }

        [Member(2)]
        public List<GoodsPackage> packages { get; set; }

        [Member(3)]
        public bool offlineMode { get; set; }

        [Member(4)]
        public int placeholderId { get; set; }
    }
}
