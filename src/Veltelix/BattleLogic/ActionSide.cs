namespace Veltelix.BattleLogic
{
    /// <summary>
    /// Current unit target.
    /// </summary>
    public enum ActionSide
    {
        /// <summary>
        /// Current ally unit
        /// </summary>
        Ally = 0,
        /// <summary>
        /// Matches the integer values of UnitEventSide for Ally and Enemy, but Self is 2 here and 3
        /// there.
        /// </summary>
        Enemy = 1,
        Self = 2
    }
}
