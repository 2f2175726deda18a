/*
 * Counts quarter turns, so the value times 90 gives the angle: DEGREES_270 is 3, and 3 × 90 = 270.
 */
namespace Ether
{
    public enum RotationType
    {
        NONE = 0,
        DEGREES_90 = 1,
        DEGREES_180 = 2,
        DEGREES_270 = 3
    }
}
