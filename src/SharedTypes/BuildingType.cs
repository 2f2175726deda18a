/*
 * Lists three building kinds: Treasure (0), Dungeon (1) and Buff (2).
 */
namespace SharedTypes
{
    public enum BuildingType
    {
        Treasure,
        Dungeon,
        Buff,
    }
}
