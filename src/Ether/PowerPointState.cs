/*
 * Lists four power point states, from NOT_AVAILABLE (0) to IN_THE_WORLD (3).
 */
namespace Ether
{
    public enum PowerPointState
    {
        NOT_AVAILABLE,
        AVAILABLE,
        NEAR_THE_WORLD,
        IN_THE_WORLD
    }
}
