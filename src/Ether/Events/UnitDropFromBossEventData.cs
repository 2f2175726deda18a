using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A boss dropped a creature.
    /// </summary>
    public class UnitDropFromBossEventData : EventObjectBase
    {
        public BossData bossData;
        public UnitData unitData;
    }
}
