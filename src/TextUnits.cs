/// <summary>
/// Whether text values are measured in pixels or in screen-normalized units.
/// </summary>
public enum TextUnits
{
    Pixels,
    ScreenNormalized,
}
