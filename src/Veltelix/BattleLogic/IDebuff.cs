/*
 * Describes an active debuff: its type, tick timing, ticks left and duration.
 */
namespace Veltelix.BattleLogic
{
    public interface IDebuff
    {
        DebuffType Type { get; }
        DebuffTickType TickType { get; }
        int TicksLeft { get; }
        int Duration { get; }
    }
}
