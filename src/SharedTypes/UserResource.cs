/*
 * Numbers user resources from 0 to 9 and sets NONE to int.MaxValue, far from the real entries.
 */
namespace SharedTypes
{
    public enum UserResource
    {
        GOLD = 0,
        BLOCKS = 1,
        ETHER = 2,
        REAL_MONEY = 3,
        LIVES = 4,
        FRIENDS_POINTS = 5,
        CRYSTALS = 6,
        ETHER_WIND = 7,
        FREE = 8,
        JOKER = 9,
        
        NONE = int.MaxValue
    }
}
