using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A booster gave a creature from the given pool.
    /// </summary>
    public class UnitDropFromBoosterEventData : EventObjectBase
    {
        public UnitInstance unitInstance;
        public UnitDrop.Pool.PoolType poolType;

        public UnitDropFromBoosterEventData(UnitInstance unitInstance, UnitDrop.Pool.PoolType poolType)
        {
            this.unitInstance = unitInstance;
            this.poolType = poolType;
        }
    }
}
