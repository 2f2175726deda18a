using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A PvP revenge battle was won.
    /// </summary>
    public class APVPRevengeVictoryEventData : EventObjectBase { }
}
