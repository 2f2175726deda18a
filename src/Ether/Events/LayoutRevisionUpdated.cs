using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A newer shop layout revision arrived.
    /// </summary>
    public class LayoutRevisionUpdated : EventObjectBase { }
}
