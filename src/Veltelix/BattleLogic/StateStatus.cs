/*
 * Reports a state step as Done (0), InProgress (1) or Error (2).
 */
namespace Veltelix.BattleLogic
{
    public enum StateStatus
    {
        Done,
        InProgress,
        Error,
    }
}
