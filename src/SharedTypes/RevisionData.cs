using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The revision of a copy the client holds, sent for the server to say whether it is current.
    /// </summary>
    public class RevisionData
    {
        [Member(0)]
        public int revision { get; set; }
    }
}
