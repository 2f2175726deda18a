/*
 * Lists resources for actions. Most numbers match UserResource, but Blocks is 1000 rather than 1,
 * and MaxBloks (1001) has no counterpart.
 */
namespace Veltelix.PlayMaker.Actions
{
    public enum ResourceType
    {
        Gold = 0,
        Ether = 2,
        FriendPoints = 5,
        Lives = 4,
        Crystals = 6,
        EtherWind = 7,

        Blocks = 1000,
        MaxBloks = 1001,
    }
}
