using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The player connected Google Play.
    /// </summary>
    public class GooglePlayConneted : EventObjectBase { }
}
