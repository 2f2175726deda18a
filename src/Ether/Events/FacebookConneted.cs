using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The player connected Facebook.
    /// </summary>
    public class FacebookConneted : EventObjectBase { }
}
