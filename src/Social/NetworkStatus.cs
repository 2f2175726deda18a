/*
 * Lists network states, from Disconnected (0) through OK and MissedConnection to Conflicted (3).
 */
namespace Social
{
    public enum NetworkStatus
    {
        Disconnected,
        OK,
        MissedConnection,
        Conflicted,
    }
}
