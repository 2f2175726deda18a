/*
 * Lists terrain kinds: NONE (0), ten concrete terrains from 1 to 10, and PATTERN_ANY (11).
 */
namespace SharedTypes
{
    public enum TerrainType
    {
        NONE = 0,
        ETHER = 1,
        FOREST = 2,
        LAKE = 3,
        GLADE = 4,
        MOUNTAINS = 5,
        ICE = 6,
        SNOW = 7,
        LAVA = 8,
        FIELD = 9,
        ROCK = 10,
        PATTERN_ANY = 11
    }
}
