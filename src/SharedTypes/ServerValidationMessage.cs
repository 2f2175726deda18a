using System.Collections.Generic;
using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The server checked a purchase; the goods are given now unless they were given already in
    /// offline mode.
    /// </summary>
    public class ServerValidationMessage
    {
        public ServerValidationMessage()
        {
            packages = new List<GoodsPackage>();
        }

        [Member(0)]
        public List<GoodsPackage> packages { get; set; }

        [Member(1)]
        public PurchaseSource purchaseSource { get; set; }

        [Member(2)]
        public bool offlineMode { get; set; }

        [Member(3)]
        public int placeholderId { get; set; }

        [Member(4)]
        public int timeStamp { get; set; }
    }
}
