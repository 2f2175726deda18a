namespace Veltelix.Battle
{
    /// <summary>
    /// Victory 0, Defeat 1, Draw 2.
    /// </summary>
    public enum BattleEndType
    {
        /// <summary>
        /// Победа.
        /// </summary>
        Victory,

        /// <summary>
        /// Проигрыш.
        /// </summary>
        Defeat,

        /// <summary>
        /// Ничья.
        /// </summary>
        Draw
    }
}
