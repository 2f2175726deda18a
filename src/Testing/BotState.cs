/*
 * Lists the states a testing bot can be in, ten values starting from Unauthorized (0).
 */
namespace Testing
{
    public enum BotState
    {
        Unauthorized,
        Authorized,
        Unregistered,
        NoLacationData,
        Metagame,
        ArenaBrief,
        Battle,
        Shop,
        Exitting,
        Leaderboars,
    }
}
