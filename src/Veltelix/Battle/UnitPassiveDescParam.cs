namespace Veltelix.Battle
{
    /// <summary>
    /// Паспортные данные юнита
    /// </summary>
    public enum UnitPassiveDescParam
    {
        /// <summary>
        /// Здоровье
        /// </summary>
        Health = 10,

        /// <summary>
        /// Атака
        /// </summary>
        Attack = 20,

        /// <summary>
        /// Взрыв
        /// </summary>
        Blast = 110,

        /// <summary>
        /// Удар молнией
        /// </summary>
        Bolt = 120,

        /// <summary>
        /// Вампиризм
        /// </summary>
        Vamp = 121,

        /// <summary>
        /// Исцеление
        /// </summary>
        Heal = 122,

        /// <summary>
        /// Ability parameters use the 110s and 120s; Health and Attack use 10 and 20.
        /// </summary>
        Feed = 123,

        /// <summary>
        /// Зеркало
        /// </summary>
        Mirror = 124,

        /// <summary>
        /// 125 is the last value in the 120s group.
        /// </summary>
        Absorb = 125
    }
}
