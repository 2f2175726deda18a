/// <summary>
/// Outcome of the last mission, where None (value zero) is the default.
/// </summary>
public enum LastMissionStatus
{
    None,
    FailedMeta,
    FailedBoss,
    Victory
}
