/// <summary>
/// Five reference points for text, with TopLeft (value zero) as the default.
/// </summary>
public enum TextOrigin
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
    Center,
}
