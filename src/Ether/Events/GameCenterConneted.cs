using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The player connected Game Center.
    /// </summary>
    public class GameCenterConneted : EventObjectBase { }
}
