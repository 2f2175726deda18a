using Logic;

namespace Ether.Events
{
    /// <summary>
    /// Consumables of package goodsId were bought; quantity is the amount bought today.
    /// </summary>
    public class CrystalsBought : EventObjectBase
    {
        public int goodsId;
        public int quantity;

        public CrystalsBought(int goodsId, int quantity)
        {
            this.goodsId = goodsId;
            this.quantity = quantity;
        }
    }
}
