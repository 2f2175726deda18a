/*
 * Tracks one power point's terrain and placement state: SetAvailable stores the terrain and marks
 * it AVAILABLE, then the two placement calls advance the state, each checked against the numeric
 * order of PowerPointState.
 */
using ProtoBuf;
using SharedTypes;

namespace Ether
{
    public class PowerPoint
    {
        # region Properties

        public PowerPointState State { get; protected set; }

        public TerrainType TerrainType { get; protected set; }

        #endregion Properties

        public PowerPoint()
        {
            State = PowerPointState.NOT_AVAILABLE;
            TerrainType = TerrainType.NONE;
        }

        #region Public Methods

        /// <summary>
        /// Works from any state and always returns false.
        /// </summary>
        public bool SetAvailable(TerrainType terrain)
        {
            TerrainType = terrain;
            State = PowerPointState.AVAILABLE;
            return false;
        }

        public void OnPlaceNearWorld()
        {
            // Accepts any state not above AVAILABLE in enum order; from a later state the state is
            // kept and an error is logged.
            if (State <= PowerPointState.AVAILABLE)
            {
                State = PowerPointState.NEAR_THE_WORLD;
            }
            else
            {
                UnityEngine.Debug.LogError("PowerPoint place near the world failed");
            }
        }

        public void OnPlaceInWorld()
        {
            // Same rule with NEAR_THE_WORLD as the limit, so an AVAILABLE point can go straight
            // in.
            if (State <= PowerPointState.NEAR_THE_WORLD)
            {
                State = PowerPointState.IN_THE_WORLD;
            }
            else
            {
                UnityEngine.Debug.LogError("PowerPoint place in the world failed");
            }
        }

        #endregion Public Methods
    }
}
