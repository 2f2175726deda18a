using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A boss appeared in the world.
    /// </summary>
    public class BossAppearedEventData : EventObjectBase { }
}
