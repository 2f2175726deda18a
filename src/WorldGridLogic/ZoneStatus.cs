/*
 * Tracks a zone as EMPTY (0), NOT_COMPLETED (1) or COMPLETED (2).
 */
namespace WorldGridLogic
{
    public enum ZoneStatus
    {
        EMPTY,
        NOT_COMPLETED,
        COMPLETED,
    }
}
