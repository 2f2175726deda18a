using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The server marked the player as breaking the in-app purchase rules, or cleared the mark.
    /// </summary>
    public class SetCheaterStatus
    {
        [Member(0)]
        public bool cheaterStatus { get; set; }
    }
}
