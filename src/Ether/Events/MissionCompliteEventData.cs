/*
 * Carries the GameMission given to its constructor, in a public field that any holder may
 * reassign.
 */
using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A mission was completed.
    /// </summary>
    public class MissionCompliteEventData : EventObjectBase
    {
        public GameMission gameMission;

        public MissionCompliteEventData(GameMission gameMission)
        {
            this.gameMission = gameMission;
        }
    }
}
