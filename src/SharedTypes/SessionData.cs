using static Spark;

namespace SharedTypes
{
    /// <summary>
    /// The session the server opens at login: its id and the key that signs the session's
    /// requests.
    /// </summary>
    public class SessionData
    {
        [Member(0)]
        public string IdString { get; set; }

        [Member(1)]
        public byte[] Key { get; set; }
    }
}
