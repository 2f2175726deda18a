/*
 * Tracks a unit's charge as NotAvailable (0), Available (1) or Actived (2).
 */
namespace Veltelix.BattleLogic
{
    public enum UnitChargeState
    {
        NotAvailable,
        Available,
        Actived
    }
}
