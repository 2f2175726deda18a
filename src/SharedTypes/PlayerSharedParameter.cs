/*
 * Lists shared player values. INVALID is 5, so the default value is LEVEL.
 */
namespace SharedTypes
{
    public enum PlayerSharedParameter
    {
        LEVEL,
        GOLD,
        BLOCKS,
        ELO,
        EFFECTIVENESS,
        INVALID
    }
}
