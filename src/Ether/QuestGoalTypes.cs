/*
 * Defines how a quest goal is compared and what it counts, and both enums keep INVALID at zero.
 */
namespace Ether
{
    public enum QuestGoalOperator
    {
        INVALID = 0,
        GT_EQ = 1,
    }

    /// <summary>
    /// Values are set by hand and skip 3, 8 and 11 to 14, so stored numbers must match these
    /// exactly.
    /// </summary>
    public enum QuestGoalType
    {
        INVALID = 0,

        WIN_BOSS = 1,
        WIN_PVP_BATTLE = 2,

        GAIN_GOLD = 4,

        RECYCLE_BLOCK = 5,
        PLACE_BLOCK = 6,

        COMPLETE_ZONE = 7,
        COMPLETE_MISSION = 9,
        FIND_CREATURE = 10,

		PLACE_ALL_BLOCKS = 15,
    }
}
