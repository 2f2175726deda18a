/// <summary>
/// Two hardware modes, PVR or ETC, with PVR as the default zero value.
/// </summary>
public enum HWMode
{
    PVR,
    ETC
}
