/*
 * Lists battle modes: PVE (0), PVP (1) and ASYNC_PVP (2).
 */
namespace SharedTypes
{
    public enum BattleType
    {
        PVE,
        PVP,
        ASYNC_PVP
    }
}
