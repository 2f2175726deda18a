using System;

namespace Veltelix.Battle
{
    /// <summary>
    /// Уровень редкости юнита.
    /// </summary>
    [Flags]
    public enum UnitRarityFlag
    {
        /// <summary>
        /// Обычный.
        /// </summary>
        Common = 1,

        /// <summary>
        /// Необычный.
        /// </summary>
        Uncommon = 2,

        /// <summary>
        /// Редкий.
        /// </summary>
        Rare = 4,

        /// <summary>
        /// Лимитированный.
        /// </summary>
        HighRare = 8,

        /// <summary>
        /// Легендарный.
        /// </summary>
        Legendary = 16,

        /// <summary>
        /// Эпический.
        /// </summary>
        Epic = 32
    }
}
