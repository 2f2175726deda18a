/*
 * A cell view that does nothing. It reports the world origin, no mouse-over and no highlight,
 * ignores highlight writes, and declares mouse events that nothing here raises.
 */
using System;
using UnityEngine;

namespace Veltelix.BattleLogic
{
	public class CellViewMock : ICellView
	{
		public event Action<ICell> MouseDownEvent;
		public event Action<ICell> MouseUpEvent;
		public event Action<ICell> MouseEnterEvent;
		public event Action<ICell> MouseExitEvent;

		public Vector3 WorldPosition { get { return Vector3.zero; } }
		public Boolean IsMouseOver { get { return false; } }
		public Boolean Highlight { get { return false; } set { } }

		public void Dispose()
		{
		}
	}
}
