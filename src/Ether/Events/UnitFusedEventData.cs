/*
 * Carries four public fields set once by the constructor: the level and experience changes, the
 * UnitInstance, and isExcellent, which stays false unless a caller passes it.
 */
using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A unit was fused.
    /// </summary>
    public class UnitFusedEventData : EventObjectBase
    {
        public int levelDelta;
        public int expDelta;
        public UnitInstance unitInstance;
        public bool isExcellent;

        public UnitFusedEventData(int levelDelta, int expDelta, UnitInstance unitInstance, bool isExcellent = false)
        {
            this.levelDelta = levelDelta;
            this.expDelta = expDelta;
            this.unitInstance = unitInstance;
            this.isExcellent = isExcellent;
        }
    }
}
