/*
 * Holds MAX_ROTATION, 4, which equals the count of RotationType values NONE through DEGREES_270.
 */
namespace Ether
{
    public static class EtherConstants
    {
        public const int MAX_ROTATION = 4;
    }
}
