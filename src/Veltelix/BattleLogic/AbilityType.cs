namespace Veltelix.BattleLogic
{
    /// <summary>
    /// Тип способности.
    /// </summary>
    public enum AbilityType
    {
        /// <summary>
        /// Авто.
        /// </summary>
        Auto = 0,

        /// <summary>
        /// Спец.
        /// </summary>
        Special = 1,

        /// <summary>
        /// Паспортная.
        /// </summary>
        Passive = 2
    }
}
