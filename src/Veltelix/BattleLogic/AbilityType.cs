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
        Passive = 2,

        /// <summary>
        /// The etherlord's hand: cast by the arena from a unit that stands for the hero, so none
        /// of the auto, special or passive rules apply to it.
        /// </summary>
        Hero = 3
    }
}
