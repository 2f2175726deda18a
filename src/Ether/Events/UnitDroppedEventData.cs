using Logic;
using UnityEngine;
using SharedTypes;

namespace Ether.Events
{
    /// <summary>
    /// A creature dropped from a zone of the world, with the ether that came with it.
    /// </summary>
    public class UnitDroppedEventData : EventObjectBase
    {
        public UnitInstance unitInstance;
        public int ether;
        public TerrainType terrainType;
        public Vector3 worldPos;
        public UnitDrop.Pool.PoolType poolType;
        public bool autoComplete;
        public GameMission gameMission;
    }
}
