/*
 * A view that does nothing. OnAddUnit always reports success, DisappearAndDisposeUnit is always
 * false, and every other call is ignored, so the battle logic can run without scene objects.
 */
using System;

namespace Veltelix.BattleLogic
{
	public class BattlefieldViewMock : IBattlefieldView
	{
		public Boolean DisappearAndDisposeUnit { get { return false; } }

		public Boolean OnAddUnit( IUnit unit )
		{
			return true;
		}

		public void UpdateLookAtPosition( IUnit unit )
		{
		}

		public void OnChangeUnitPosition( ICell currentCell, ICell newCell )
		{
		}

		public void Dispose()
		{
		}

		public void Dispose( UnitSide side )
		{
		}

		public void DisappearAndDispose( ICell cell, Action afterCellsDispose, Action afterUnitsDispose )
		{
		}

		public void DisappearAndDispose( UnitSide side, Action afterCellsDispose, Action afterUnitsDispose )
		{
		}
	}
}
