/*
 * Lists the steps of an auto attack, from Idle through reflection to NextTurn.
 */
namespace Veltelix.BattleLogic
{
    public enum AutoAttackState
    {
        Idle,
        AttackBegin,
        Attack,
        AttackEnd,
        ReflectionBegin,
        Reflection,
        NextTurn,
    }
}
