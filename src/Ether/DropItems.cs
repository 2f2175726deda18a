namespace Ether
{
    /// <summary>
    /// What a battle drops as the team bonus of its result. No battle fills it yet.
    /// </summary>
    public class DropItems
    {
    }
}
