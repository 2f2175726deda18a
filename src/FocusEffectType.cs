/// <summary>
/// Values are grouped by tens; a new variant goes inside its family's range.
/// </summary>
public enum FocusEffectType
{
    /// <summary>
    /// Zero marks an unset effect.
    /// </summary>
    Invalid = 0,

    /// <summary>
    /// Фокус.
    /// </summary>
    Default = 1,

    /// <summary>
    /// Стрелочка.
    /// </summary>
    Arrow = 10,

    /// <summary>
    /// Пальчик.
    /// </summary>
    Finger = 15,

    /// <summary>
    /// Палец с тапом.
    /// </summary>
    FingerTap = 16,

    /// <summary>
    /// Палец с зажатием.
    /// </summary>
    FingerLongTap = 17,

    /// <summary>
    /// Push-style effects sit in the 20s, looks in the 30s and pushes in the 40s.
    /// </summary>
    LongPush = 20,

    LongPush2 = 21,

    Look = 30,

    Look2 = 31,

    Look3 = 32,

    Look4 = 33,

    Look5 = 34,

    Look6 = 35,

    Look7 = 36,

    Push = 40,

    Push2 = 41,

    Push3 = 42
}
