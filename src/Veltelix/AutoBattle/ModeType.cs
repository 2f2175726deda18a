/*
 * Three auto-battle pairing modes, with SelectedVsSelected (value zero) as the default.
 */
namespace Veltelix.AutoBattle
{
    public enum ModeType
    {
        SelectedVsSelected,
        PairVsPair,
        All1vs1,
    }
}
