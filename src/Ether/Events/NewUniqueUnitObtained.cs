using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A creature of a kind the player did not have joined the collection; uniqueUnitsCount is how
    /// many kinds the player has now.
    /// </summary>
    public class NewUniqueUnitObtained : EventObjectBase
    {
        public UnitInstance unitInstance;
        public int uniqueUnitsCount;

        public NewUniqueUnitObtained(UnitInstance unitInstance, int uniqueUnitsCount)
        {
            this.unitInstance = unitInstance;
            this.uniqueUnitsCount = uniqueUnitsCount;
        }
    }
}
