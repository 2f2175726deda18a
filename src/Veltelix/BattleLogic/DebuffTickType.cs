/*
 * Says when a debuff ticks. The members and their values 0 to 7 match BuffTickType.
 */
namespace Veltelix.BattleLogic
{
    public enum DebuffTickType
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
