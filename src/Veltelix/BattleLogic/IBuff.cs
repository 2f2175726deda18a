/*
 * Describes an active buff: its type, when it ticks, the ticks left and its duration.
 */
namespace Veltelix.BattleLogic
{

    public interface IBuff
    {
        BuffType Type { get; }
        BuffTickType TickType { get; }
        int TicksLeft { get; }
        int Duration { get; }
    }
}
