/// <summary>
/// Effect type in the building prefab.
/// </summary>
public enum BuildingEffectType
{
    /// <summary>
    /// APPEARANCE is 0 and PERMANENT is 1.
    /// </summary>
    APPEARANCE,

    PERMANENT
}
