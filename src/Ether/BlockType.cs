/*
 * Names six block layouts numbered 1 to 6, with zero kept for INVALID so an unset value reads as
 * invalid.
 */
namespace Ether
{
    public enum BlockType
    {
        INVALID = 0,
        ONE_PRIMARY = 1,
        TWO_PRIMARY = 2,
        THREE_PRIMARY = 3,
        ALL_PRIMARY = 4,
        CROSS_PRIMARY = 5,
        TRIAD_TWO_PRIMARY = 6,
    }
}
