namespace SharedTypes
{
    /// <summary>
    /// The server's answer when a social network account is already tied to another player, to
    /// be merged with this one; it carries nothing the client reads.
    /// </summary>
    public class MergeBundle { }
}
