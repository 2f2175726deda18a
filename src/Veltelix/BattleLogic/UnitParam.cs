/*
 * Selects a unit stat. No member has the value 1, so Health is 2 and MaxHealth is 3.
 */
namespace Veltelix.BattleLogic
{
    public enum UnitParam
    {
        Attack = 0,
        Health = 2,
        MaxHealth = 3,
    }
}
