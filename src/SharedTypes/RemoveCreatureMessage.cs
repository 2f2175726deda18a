using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// An administrator took a creature from the player.
    /// </summary>
    public class RemoveCreatureMessage
    {
        [Member(0)]
        public int collectionId { get; set; }
    }
}
