/*
 * No-op IBuffView: every callback, Dispose included, does nothing, so a BuffManager built while
 * BattleViewContainer.Mock is set has no visual side effects.
 */
namespace Veltelix.BattleLogic
{
    public class BuffViewMock : IBuffView
    {
        public void OnAttackBegin(BuffType buffType)
        {
        }

        public void OnAttackEnd(BuffType buffType)
        {
        }

        public void OnAdd(BuffType buffType)
        {
        }

        public void OnUpdate(BuffType buffType)
        {
        }

        public void OnRemove(BuffType buffType)
        {
        }

        public void OnIgnore(BuffType buffType)
        {
        }

        public void Dispose()
        {
        }
    }
}
