/*
 * Records where a purchase came from, with nine sources numbered 0 to 8 and STORE as the default.
 */
namespace SharedTypes
{
    public enum PurchaseSource
    {
        STORE,
        REGULAR_OFFER,
        DAILY_REWARD,
        INSUFFICIENT_ETHER_OFFER,
        FB_INVITE_REWARD,
        GIVEN_BY_ADMIN,
        RESTORED_IOS_TRANSACTION,
        PVP_ARENA_REWARD,
        GOOGLE_QUEST_REWARD,
    }
}
