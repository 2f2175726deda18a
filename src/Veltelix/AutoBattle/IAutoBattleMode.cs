/*
 * Auto-battle mode contract: one call sets up battles on an AutoBattleManager.
 */
namespace Veltelix.AutoBattle
{
    public interface IAutoBattleMode
    {
        void InitBattles(AutoBattleManager autoBattleManager);
    }
}
