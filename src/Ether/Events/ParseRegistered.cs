using Logic;

namespace Ether.Events
{
    /// <summary>
    /// The device registered with Parse under objectId.
    /// </summary>
    public class ParseRegistered : EventObjectBase
    {
        public string objectId;

        public ParseRegistered(string objectId)
        {
            this.objectId = objectId;
        }
    }
}
