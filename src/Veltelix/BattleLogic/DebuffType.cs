/*
 * Lists six debuff kinds, from Poison (0) to Shock (5).
 */
namespace Veltelix.BattleLogic
{
    public enum DebuffType
    {
        Poison,
        DecreaseAttack,
        DecreaseDefence,
        Stun,
        Ignite,
        Shock
    }
}
