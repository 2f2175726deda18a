/*
 * Receives buff display events for a BuffType: attack begin and end, add, update, remove and
 * ignore.
 */
namespace Veltelix.BattleLogic
{
    public interface IBuffView
    {
        void OnAttackBegin(BuffType buffType);
        void OnAttackEnd(BuffType buffType);
        void OnAdd(BuffType buffType);
        void OnUpdate(BuffType buffType);
        void OnRemove(BuffType buffType);
        void OnIgnore(BuffType buffType);

        void Dispose();
    }
}
