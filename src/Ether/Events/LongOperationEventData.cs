using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A long operation is under way, for which a spinner shows.
    /// </summary>
    public class LongOperationEventData : EventObjectBase { }
}
