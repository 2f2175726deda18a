/*
 * Drives the unit table during arena deckbuilding for one position. The window asks it for
 * filtering, sort order and slot states, and slot clicks become the onUnitSelected or onCancelled
 * callbacks. Both are invoked without a null check, so the owner must assign them before any click
 * arrives. setUnit switches the edited unit and refreshes the table by refiltering, repositioning
 * and restating the slots, in that order.
 */
using System;
using Common;
using Veltelix.Battle;
using SharedTypes;
using Logic;
using Veltelix.BattleLogic;

/// <summary>
/// Select logic for deck builder arena v2.5
/// </summary>
public class ArenaDeckSelectLogic : SelectLogicBase
{
	public Action<UnitPos, int> onUnitSelected;
	public Action onCancelled;
	protected UnitTableWindowBase _window;
	protected ArenaMain _arena;

	public ArenaDeckSelectLogic(
		UnitTableWindowBase window,
		ArenaMain arena,
		Unit unit)
	{
		_window = window;
		_arena = arena;
		this.unit = unit;
	}

	public Unit unit
	{
		get;
		private set;
	}
	
	public UnitPos unitPos
	{
		get { return unit.Position; }
	}
	
	public override UnitProcessor.ISelection selection
	{
		get
		{
			throw new NotSupportedException();
		}
	}

	public override bool IsFloating
	{
		get { throw new NotSupportedException(); }
	}

	public override Comparison<UnitInstance> defaultSort
	{
		get
		{
			return delegate(UnitInstance u1, UnitInstance u2)
			{
				// The sort key is 0 for the unit currently at this position and 1 for any other,
				// so that unit comes first: current against other gives 0 - 1 = -1. All other
				// pairs compare equal.
				int u1IsSelected = (u1.CollectionId == unit.UnitInstance.CollectionId) ? 0 : 1;
				int u2IsSelected = (u2.CollectionId == unit.UnitInstance.CollectionId) ? 0 : 1;
				return u1IsSelected - u2IsSelected;
			};
		}
	}

	public override bool defaultFilter(UnitInstance unit)
	{
		// Hides any unit whose collection id already appears among the aggressor's units.
		foreach(Unit oppUnit in _arena.Agressor.Units)
		{
			if( oppUnit.UnitInstance.CollectionId == unit.CollectionId )
			{
				return false;
			}
		}
		return true;
	}

	public override void onSlotClick(FusionCreatureSlot slot)
	{
		switch (slot.state)
		{
			case FusionCreatureSlot.State.NORMAL:
				onUnitSelected(unitPos, slot.unitInstance.CollectionId);
				break;
			// Clicking a highlighted slot cancels instead of selecting; slots in any other state
			// do nothing.
			case FusionCreatureSlot.State.HIGHLIGHTED:
				onCancelled();
				break;
		}
	}

	public override void onCancelClick()
	{
		onCancelled();
	}

	public override void onApplyClick()
	{
		throw new NotSupportedException();
	}

	public override void updateWidgetStates()
	{
		int visibleSlots = 0;
		foreach (UnityEngine.Transform transform in _window._grid.transform)
		{
			FusionCreatureSlot slot = transform.GetComponent<FusionCreatureSlot>();

			// Only enabled slots are counted, and a count of zero switches the window's hint to
			// NoCreatures.
			if(slot.enabled)
			{
				++visibleSlots;
			}
			slot.state = 
				(unit.UnitInstance.CollectionId != slot.unitInstance.CollectionId) ?
					FusionCreatureSlot.State.NORMAL : FusionCreatureSlot.State.SELECTED;
		}

		if (_window._feedersCountLabel != null)
		{
			Common.GoHelper.ui_setActiveRec(_window._feedersCountLabel, false);
		}

		if (visibleSlots == 0)
		{
			_window.setHintTextMode(UnitTableWindowBase.HintTextMode.NoCreatures);
		}
		else
		{
			_window.setHintTextMode(UnitTableWindowBase.HintTextMode.None);
		}
	}

	public override UnitTableWindowBase.TablePosition getTablePosition()
	{
		return UnitTableWindowBase.TablePosition.ArenaDeckbuilding;
	}

	public void setUnit(Unit unit)
	{
		// A repeated call with the same unit skips the refresh entirely.
		if (this.unit != unit)
		{
			this.unit = unit;
			_window._filter(true);
			_window._grid.Reposition();
			updateWidgetStates();
		}
	}
}
