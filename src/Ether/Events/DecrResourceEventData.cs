using SharedTypes;

namespace Ether.Events
{
    /// <summary>
    /// A resource went down by value.
    /// </summary>
    public class DecrResourceEventData : UserResourceEventData
    {
        public DecrResourceEventData(UserResource resourceType, int value)
        {
            this.resourceType = resourceType;
            this.value = value;
        }
    }
}
