/// <summary>
/// Objects in Metagame.
/// </summary>
public enum MGObject
{
    /// <summary>
    /// This is the first member, so its value is 0, which is what any unset MGObject field holds.
    /// </summary>
    UNKNOWN,
    POWER_POINT_NEAR,
    POWER_POINT_FAR,
    POWER_POINT_ON,
    POWER_POINT_ON_FOREST,
    POWER_POINT_ON_GLADE,
    POWER_POINT_ON_LAKE,
    POWER_POINT_ON_ROCK,
    POWER_POINT_ON_ICE,
    POWER_POINT_ON_WATER,
    OUTLINE_CORNER_1_SOUTH,
    OUTLINE_CORNER_1_WEST,
    OUTLINE_CORNER_2_SOUTH,
    OUTLINE_CORNER_2_WEST,
    OUTLINE_CORNER_3,
    JOKER_BLOCK,
    GENESIS_BLOCK,
    FILLER_EVENT_BLOCK,
    HARMONY_EVENT_BLOCK,
    CRYSTAL_UNCOMMON,
    CRYSTAL_COMMON,
    CRYSTAL_RARE,
    /// <summary>
    /// Values are implicit, so appending here keeps existing numbers, while inserting above would
    /// renumber every later member.
    /// </summary>
    FUSION_PEDESTAL
}
