/*
 * Lists two PvP interval kinds, Weak (0) and Strong (1).
 */
namespace SharedTypes
{
    public enum PvPIntervalType
    {
        Weak,
        Strong,
    }
}
