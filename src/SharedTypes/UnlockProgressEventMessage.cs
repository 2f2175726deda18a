using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// An administrator unlocked the campaign up to MissionId.
    /// </summary>
    public class UnlockProgressEventMessage
    {
        [Member(0)]
        public int MissionId { get; set; }
    }
}
