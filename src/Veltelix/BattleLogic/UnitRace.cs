/*
 * Lists three races plus NoRace (3). RaceFlag shifts by these numbers.
 */
namespace Veltelix.BattleLogic
{
    public enum UnitRace
    {
        Chaot,
        Kinet,
        Vital,
        NoRace
    }
}
