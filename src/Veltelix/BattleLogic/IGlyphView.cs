/*
 * Shows and hides a glyph's effects: creation on a cell, charge, activation, removal and
 * destruction.
 */
namespace Veltelix.BattleLogic
{
    public interface IGlyphView
    {
        void CreateEffect(ICell cell);

        void OnActivate(IUnit unit);

        void ShowEffect();
		/// <summary>
		/// Takes a side and a position, which together pick one of the six battlefield slots.
		/// </summary>
		void ShowChargeEffect(UnitSide side, UnitPos position);
	    void ShowActivationEffect();
        void ShowRemoveEffect();
        void ShowDestroyEffect();

        void HideEffect();

        void Dispose();
    }
}
