using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A block phantom was placed on the grid.
    /// </summary>
    public class PhantomPlacedEventData : EventObjectBase { }
}
