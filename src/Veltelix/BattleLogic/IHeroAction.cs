/*
 * Describes a queued hero action with a kind, an Execute call, and run and done flags.
 */
namespace Veltelix.BattleLogic
{
    public interface IHeroAction
    {
        HeroActionType ActionType { get; }

        void Execute();

        bool IsRun { get; }
        bool IsDone { get; }
    }
}
