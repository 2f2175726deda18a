using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The server marked the player as a tester, or cleared the mark.
    /// </summary>
    public class SetTestStatusMessage
    {
        [Member(0)]
        public bool testStatus { get; set; }
    }
}
