/*
 * IGlyphView whose every method does nothing, so glyph logic runs with no visual effect; GlyphBase
 * can call its OnActivate and Dispose unchanged.
 */
namespace Veltelix.BattleLogic
{
	public class GlyphViewMock : IGlyphView
	{
		public GlyphViewMock()
		{
		}

		public void CreateEffect(ICell cell)
		{
		}

		public void OnActivate(IUnit unit)
		{
		}

		public void ShowEffect()
		{
		}

		public void ShowChargeEffect(UnitSide side, UnitPos position)
		{
		}

		public void ShowActivationEffect()
		{
		}

		public void ShowRemoveEffect()
		{
		}

		public void ShowDestroyEffect()
		{
		}

		public void HideEffect()
		{
		}

		public void Dispose()
		{
		}
	}
}
