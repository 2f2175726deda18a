namespace Veltelix.Battle
{
    /// <summary>
    /// Уровень редкости юнита.
    /// </summary>
    public enum UnitRarity : int
    {
        /// <summary>
        /// Обычный.
        /// </summary>
        Common = 0,
        /// <summary>
        /// Необычный.
        /// </summary>
        Uncommon = 1,
        /// <summary>
        /// Редкий.
        /// </summary>
        Rare = 2,
        /// <summary>
        /// Лимитированный.
        /// </summary>
        HighRare = 3,
        /// <summary>
        /// Легендарный.
        /// </summary>
        Legendary = 4,
        /// <summary>
        /// Эпический
        /// </summary>
        Epic = 5,
        /// <summary>
        /// Максимальное значение.
        /// </summary>
        MAX_VAL = 6,
    }
}
