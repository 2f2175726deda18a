using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A PvP attack was won.
    /// </summary>
    public class APVPAttackVictoryEventData : EventObjectBase { }
}
