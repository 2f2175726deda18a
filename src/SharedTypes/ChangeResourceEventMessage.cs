using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The server changed one of the player's resources by Change, up or down.
    /// </summary>
    public class ChangeResourceEventMessage
    {
        [Member(0)]
        public UserResource Resource { get; set; }

        [Member(1)]
        public int Change { get; set; }
    }
}
