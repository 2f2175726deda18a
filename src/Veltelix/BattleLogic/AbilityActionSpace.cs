namespace Veltelix.BattleLogic
{
    /// <summary>
    /// Unit action scale.
    /// </summary>
    public enum AbilityActionSpace
    {
        /// <summary>
        /// Screen is 0 and Side is 1.
        /// </summary>
        Screen,
        Side
    }
}
