/*
 * Carries the unlocked GameMission from its constructor, in a public field any holder may
 * reassign.
 */
using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A mission was unlocked.
    /// </summary>
    public class MissionUnlockedEventData : EventObjectBase
    {
        public GameMission gameMission;

        public MissionUnlockedEventData(GameMission gameMission)
        {
            this.gameMission = gameMission;
        }
    }
}
