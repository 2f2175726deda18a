using Logic;
using UnityEngine;

namespace Ether.Events
{
    /// <summary>
    /// Ether dropped at a place in the world.
    /// </summary>
    public class EtherLootDroppedEventData : EventObjectBase
    {
        public int ether;
        public Vector3 worldPos;
    }
}
