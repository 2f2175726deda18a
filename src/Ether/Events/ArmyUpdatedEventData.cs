using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The player's deck changed.
    /// </summary>
    public class ArmyUpdatedEventData : EventObjectBase { }
}
