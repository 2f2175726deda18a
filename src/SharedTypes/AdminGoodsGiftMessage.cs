using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// An administrator gave the player the goods goodsId.
    /// </summary>
    public class AdminGoodsGiftMessage
    {
        [Member(0)]
        public int goodsId { get; set; }

        [Member(1)]
        public int timeStamp { get; set; }
    }
}
