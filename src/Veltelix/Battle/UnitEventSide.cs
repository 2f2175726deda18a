namespace Veltelix.Battle
{
    /// <summary>
    /// Side of holder of current action source ability.
    /// </summary>
    public enum UnitEventSide : int
    {
        /// <summary>
        /// Explicit int values from 0 to 3.
        /// </summary>
        Ally = 0,
        Enemy = 1,
        AllyOrEnemy = 2,
        Self = 3
    }
}
