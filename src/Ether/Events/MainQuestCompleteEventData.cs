using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The location's main quest is complete.
    /// </summary>
    public class MainQuestCompleteEventData : EventObjectBase { }
}
