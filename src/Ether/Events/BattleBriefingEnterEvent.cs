using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The battle briefing was opened.
    /// </summary>
    public class BattleBriefingEnterEvent : EventObjectBase { }
}
