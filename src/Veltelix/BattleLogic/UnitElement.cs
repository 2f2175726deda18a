/*
 * Lists unit elements in steps of ten: Normal 0, Fire 10, Water 20, Earth 30.
 */
namespace Veltelix.BattleLogic
{
    public enum UnitElement
    {
        Normal = 0,
        Fire = 10,
        Water = 20,
        Earth = 30,
    }
}
