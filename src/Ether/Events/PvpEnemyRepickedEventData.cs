using Logic;
using SharedTypes;
using static SharedConsts;

namespace Ether.Events
{
    /// <summary>
    /// A new PvP enemy was picked; connectionStatus tells whether one could be had.
    /// </summary>
    public class PvpEnemyRepickedEventData : EventObjectBase
    {
        public ArmyDescription armyDescription;
        public ServerResponseCodes connectionStatus;

        public PvpEnemyRepickedEventData(ArmyDescription armyDescription, ServerResponseCodes connectionStatus)
        {
            this.armyDescription = armyDescription;
            this.connectionStatus = connectionStatus;
        }
    }
}
