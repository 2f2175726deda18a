/*
 * Ranks unit variation in tens: Common 10, Minion 20, Boss 30. Zero has no name.
 */
namespace Veltelix.BattleLogic
{
    public enum UnitVariation
    {
        Common = 10,
        Minion = 20,
        Boss = 30,
    }
}
