using Logic;

namespace Ether.Events
{
    /// <summary>
    /// An excellent fusion was bought for the unit.
    /// </summary>
    public class UnitExcellentFusionEventData : EventObjectBase
    {
        public UnitInstance unitInstance;

        public UnitExcellentFusionEventData(UnitInstance unitInstance)
        {
            this.unitInstance = unitInstance;
        }
    }
}
