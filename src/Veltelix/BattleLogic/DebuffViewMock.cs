/*
 * No-op IDebuffView whose callbacks and Dispose do nothing; BattleViewContainer returns it when
 * Mock is set.
 */
namespace Veltelix.BattleLogic
{
    public class DebuffViewMock : IDebuffView
    {
        public void OnAdd(DebuffType debuffType)
        {
        }

        public void OnUpdate(DebuffType debuffType)
        {
        }

        public void OnRemove(DebuffType debuffType)
        {
        }

        public void OnIgnore(DebuffType debuffType)
        {
        }

        public void Dispose()
        {
        }
    }
}
