using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A chest was opened.
    /// </summary>
    public class OpenChestEventData : EventObjectBase
    {
        public ChestState chest;
    }
}
