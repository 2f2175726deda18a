namespace Veltelix.BattleLogic
{
    /// <summary>
    /// Condition type for action condition.
    /// </summary>
    public enum ActionConditionType2
    {
        /// <summary>
        /// Full health.
        /// </summary>
        HasMaxHealth = 0,

        /// <summary>
        /// Has health greater given value.
        /// </summary>
        HealthGreater = 1,

        /// <summary>
        /// Has health less given value.
        /// </summary>
        HealthLess = 2,

        /// <summary>
        /// Has given condition.
        /// </summary>
        HasCondition = 10,

        /// <summary>
        /// Havn`t given condition.
        /// </summary>
        HasNotCondition = 11,

        /// <summary>
        /// Has mana compliance.
        /// </summary>
        HasCharge = 20,

        /// <summary>
        /// Neither has mana compliance.
        /// </summary>
        HasNotCharge = 21,

        /// <summary>
        /// Mana is max (charged) (talismans only).
        /// </summary>
        OnGlyph = 22,

        /// <summary>
        /// Mana is less than max (not charged) (talismans only).
        /// </summary>
        HasOnGlyph = 23,

        /// <summary>
        /// Race compliance.
        /// </summary>
        RaceIs = 30,

        /// <summary>
        /// Race not compliance.
        /// </summary>
        RaceIsNot = 31,

        /// <summary>
        /// Type compliance.
        /// </summary>
        TypeIs = 40,

        /// <summary>
        /// Type not compliance.
        /// </summary>
        TypeIsNot = 41
    }
}
