/// <summary>
/// NUM_ARENAS equals the count of the real arenas (4), so new arenas belong before it.
/// </summary>
public enum ArenaName
{
    VITAL,

    CHAOT,

    KINET,

    SYNTHET,

    /// <summary>
    /// Количество арен.
    /// </summary>
    NUM_ARENAS,

    /// <summary>
    /// Выбор случайной стихии.
    /// </summary>
    RANDOM
}
