namespace SharedTypes
{
    /// <summary>
    /// The server's answer when a boss invader was spawned against the player; it carries nothing
    /// the client reads.
    /// </summary>
    public class PlayerIsCapturedEventMessage { }
}
