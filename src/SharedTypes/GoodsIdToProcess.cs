/*
 * Record naming goods to process: a goods id, a shop id, the purchase source and a timestamp.
 */
using static Spark;

namespace SharedTypes
{
	public class GoodsIdToProcess
	{
		[Member(0)]
		public int goodsId { get; set; }

		[Member(1)]
		public string shopId { get; set; }

		[Member(2)]
		public PurchaseSource goodsSource { get; set; }

		[Member(3)] 
		public int timeStamp { get; set; }
	}
		
}
