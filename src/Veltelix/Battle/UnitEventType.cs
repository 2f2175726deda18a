namespace Veltelix.Battle
{
    /// <summary>
    /// Conditions of action source ability.
    /// </summary>
    public enum UnitEventType
    {
        /// <summary>
        /// Values are sparse and explicit.
        /// </summary>
        Spawn = 10,

        Wounded = 15,

        Death = 20,

        AddCondition = 40,

        RemoveCondition = 41,

        AutoAbility = 90,

        /// <summary>
        /// 100 sits after AutoAbility at 90.
        /// </summary>
        SpecialAbility = 100
    }
}
