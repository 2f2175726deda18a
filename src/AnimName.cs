/// <summary>
/// Values follow declaration order from 0; inserting a member shifts every later value.
/// </summary>
public enum AnimName
{
    Idle,

    Idle_fusion,

    /// <summary>
    /// Атака.
    /// </summary>
    Attack,

    Attack2,

    Attack3,

    /// <summary>
    /// Скастовать авто/спец.
    /// </summary>
    Cast,

    /// <summary>
    /// Скастовать авто/спец
    /// </summary>
    Cast2,

    /// <summary>
    /// Урон.
    /// </summary>
    Damage,

    /// <summary>
    /// Смерть.
    /// </summary>
    Death
}
