public enum EffectAnchorType
{
    /// <summary>
    /// Нет.
    /// </summary>
    None,

    /// <summary>
    /// Наверх.
    /// </summary>
    Top,

    /// <summary>
    /// К центру.
    /// </summary>
    Center,

    /// <summary>
    /// Вниз.
    /// </summary>
    Bottom,

    /// <summary>
    /// Implicit value 4, following Bottom.
    /// </summary>
    RecieverPoint
}
