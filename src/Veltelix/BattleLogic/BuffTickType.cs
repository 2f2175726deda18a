/*
 * Says when a buff ticks. The members match DebuffTickType name for name, with values 0 to 7.
 */
namespace Veltelix.BattleLogic
{
    public enum BuffTickType
    {
        None,
        RoundBegin,
        RoundEnd,
        PlayerTurnEnd,
        DecisionBegin,
        DecisionEnd,
        AutoAttack,
        SpecilaAttack
    }
}
