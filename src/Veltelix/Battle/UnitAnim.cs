namespace Veltelix.Battle
{
    public enum UnitAnim
    {
        /// <summary>
        /// Grouped by tens: idles 0s, attacks 10s, casts 20s, damage 30, death 40. AnimName has the
        /// same names but uses plain sequential values.
        /// </summary>
        Idle = 0,

        Idle_fusion = 1,

        /// <summary>
        /// Атака.
        /// </summary>
        Attack = 10,

        /// <summary>
        /// Variants take the next value in their group.
        /// </summary>
        Attack2 = 11,

        Attack3 = 12,

        /// <summary>
        /// Скастовать авто/спец.
        /// </summary>
        Cast = 20,

        /// <summary>
        /// Скастовать авто/спец
        /// </summary>
        Cast2 = 21,

        /// <summary>
        /// Урон.
        /// </summary>
        Damage = 30,

        /// <summary>
        /// Смерть.
        /// </summary>
        Death = 40
    }
}
