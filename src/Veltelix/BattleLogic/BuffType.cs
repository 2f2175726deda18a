/*
 * Lists five buff kinds, from HealOverTime (0) to Reflection (4).
 */
namespace Veltelix.BattleLogic
{
    public enum BuffType
    {
        HealOverTime,
        IncreaseAttack,
        AbsorbShield,
        Provocation,
        Reflection,
    }
}
