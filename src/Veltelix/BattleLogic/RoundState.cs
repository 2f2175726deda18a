/*
 * Orders the phases of a round by position, from Idle (0) to RoundEnd (21).
 */
namespace Veltelix.BattleLogic
{
    public enum RoundState
    {
        Idle,

        RoundBegin,
        AutoAttackBegin,

        AutoAttack,

        AutoAttackEnd,
        AutoAttackToDecision,

        DecisionBegin,

        /// <summary>
        /// Player phases 7 to 12 mirror AI phases 13 to 18, so PlayerTurn (7) matches AiTurn (13).
        /// </summary>
        PlayerTurn,

        PlayerTurnEnd,
        PlayerActions,
        PlayerActionsEnd,

        PlayerReflectionBegin,
        PlayerReflection,

        AiTurn,

        AiTurnEnd,
        AiActions,
        AiActionsEnd,

        AiReflectionBegin,
        AiReflection,

        DecisionEnd,
        GlyphActivation,

        RoundEnd,
    }
}
