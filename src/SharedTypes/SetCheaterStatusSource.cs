/*
 * Says whether a cheater status change was AUTO (0) or ADMIN (1).
 */
namespace SharedTypes
{
    public enum SetCheaterStatusSource
    {
        AUTO,
        ADMIN
    }
}
