/*
 * Receives debuff display events by type. Unlike IBuffView, it has no attack begin or end calls.
 */
namespace Veltelix.BattleLogic
{
    public interface IDebuffView
    {
        void OnAdd(DebuffType debuffType);
        void OnUpdate(DebuffType debuffType);
        void OnRemove(DebuffType debuffType);
        void OnIgnore(DebuffType debuffType);

        void Dispose();
    }
}
