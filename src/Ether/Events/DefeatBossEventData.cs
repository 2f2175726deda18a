using Logic;

namespace Ether.Events
{
    /// <summary>
    /// A boss was defeated.
    /// </summary>
    public class DefeatBossEventData : EventObjectBase
    {
        public BossData bossData;
    }
}
