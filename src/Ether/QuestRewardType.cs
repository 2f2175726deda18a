/*
 * Lists quest reward kinds with hand-set numbers that do not follow declaration order, so only the
 * explicit value counts when stored.
 */
namespace Ether
{
    public enum QuestRewardType
    {
        INVALID = 0,

        GOLD = 1,
        REAL_MONEY = 11,
        BATTLE_STAMINA = 8,
        BLOCKS = 9,
        ETHER = 10,
        CREATURE = 2,
        ENCOUNTER = 4,
        RANDOM_ENCOUNTER = 5,

        START_BATTLE = 6,

        /// <summary>
        /// Adding 20 to each LOCK value gives the UNLOCK value for the same feature, as with
        /// LOCK_STORE 24 and UNLOCK_STORE 44. UNLOCK_BUILDING 40 has no LOCK partner.
        /// </summary>
        LOCK_REPICK = 21,
        LOCK_FUSION = 22,
        LOCK_DECKBUILDING = 23,
        LOCK_STORE = 24,
        LOCK_FLAGS = 25,
        LOCK_PVP_STREAK = 26,

        UNLOCK_BUILDING = 40,
        UNLOCK_REPICK = 41,
        UNLOCK_FUSION = 42,
        UNLOCK_DECKBUILDING = 43,
        UNLOCK_STORE = 44,
        UNLOCK_FLAGS = 45,
        UNLOCK_PVP_STREAK = 46,
    }
}
