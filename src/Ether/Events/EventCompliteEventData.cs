using Logic;

namespace Ether.Events
{
    /// <summary>
    /// An event mission was completed.
    /// </summary>
    public class EventCompliteEventData : EventObjectBase
    {
        public GameMission gameMission;

        public EventCompliteEventData(GameMission gameMission)
        {
            this.gameMission = gameMission;
        }
    }
}
