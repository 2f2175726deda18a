/*
 * Tags event messages with hand-set numbers, so declaration order does not matter. No member has 0
 * or 1, so a default value has no name.
 */
namespace SharedTypes
{
    public enum EVENT_MESSAGE_TYPES
    {
        UNTYPED = -1,
        PLAYER_IS_CAPTURED = 36,
        FRIEND_INVITE = 2,
        FRIEND_GIFT = 3,
        /// <summary>
        /// ORDER_VALIDATION_REQUEST (4) pairs with ORDER_VALIDATION_RESPONSE (15), and
        /// IOS_RESTORE_REQUEST (13) pairs with IOS_RESTORE_RESPONSE (16).
        /// </summary>
        ORDER_VALIDATION_REQUEST = 4,
        FRIEND_UPDATE = 5,
        RESOURCE_CHANGE = 6,
        ADMIN_CREATURE_GIFT = 7,
        ADMIN_UNLOCK_MISSION = 8,
        ADMIN_RESTART = 9,
        ADMIN_TUTORIAL_FIX = 10,
        ADMIN_GOODS = 11,
        ADMIN_SET_LEVEL = 12,
        IOS_RESTORE_REQUEST = 13,
        CHANGE_CHEATER_STATUS = 14,
        ORDER_VALIDATION_RESPONSE = 15,
        IOS_RESTORE_RESPONSE = 16,
        PVP_ARENA_VICTORY = 17,
        PVP_ARENA_REWARD = 18,
        CHANGE_PASSIVE_ABILITY = 19,
        REMOVE_CREATURE = 20,
        SET_TEST_STATUS = 21
    }
}
