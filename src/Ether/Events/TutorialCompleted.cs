using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The player completed the tutorial.
    /// </summary>
    public class TutorialCompleted : EventObjectBase { }
}
