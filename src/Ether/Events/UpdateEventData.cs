using Logic;

namespace Ether.Events
{
    /// <summary>
    /// One frame of the world passed.
    /// </summary>
    public class UpdateEventData : EventObjectBase
    {
        public float deltaTime;

        public UpdateEventData(float deltaTime)
        {
            this.deltaTime = deltaTime;
        }
    }
}
