using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The player completed the game.
    /// </summary>
    public class GameCompleted : EventObjectBase { }
}
