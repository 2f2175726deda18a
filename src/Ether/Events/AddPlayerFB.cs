using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The player connected Facebook and is to be added among the Facebook players.
    /// </summary>
    public class AddPlayerFB : EventObjectBase { }
}
