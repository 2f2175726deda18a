/*
 * Drives round visuals and reports Done, InProgress or Error for each round or auto attack state.
 */
namespace Veltelix.BattleLogic
{
    public interface IRoundSystemView
    {
        float StateTimeLeft { get; }

        bool IsStateTimeUp();

        StateStatus Update(RoundState currentState);
        StateStatus Update(AutoAttackState currentState);

        void Dispose();
    }
}
