namespace Veltelix.Battle
{
    /// <summary>
    /// Battle type.
    /// </summary>
    public enum BattleType
    {
        /// <summary>
        /// Unknown type.
        /// </summary>
        Unknown,

        /// <summary>
        /// Async PvP Combat.
        /// </summary>
        PvP,

        /// <summary>
        /// Boss Combat.
        /// </summary>
        Boss,

        /// <summary>
        /// Sync PvP Combat.
        /// </summary>
        RatingPvP,

        /// <summary>
        /// (PORTAL_PVP_BATTLE).
        /// </summary>
        PortalPvP,

        /// <summary>
        /// Dungeon battle.
        /// </summary>
        Dungeon,

        /// <summary>
        /// Digital Draft Battle.
        /// </summary>
        Draft,

        /// <summary>
        /// Custom Boss Battle.
        /// </summary>
        CustomBoss
    }
}
