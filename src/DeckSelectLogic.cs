/*
 * Selection logic for choosing the left, central or right unit of a deck selection in the unit
 * table. It edits the object returned by selection.getCopy() and exposes it through the selection
 * property. onApplyClick passes this logic object to the window's apply callback when one is set.
 * updateWidgetStates marks every slot matching a chosen unit as SELECTED, the highlighted slot as
 * HIGHLIGHTED, and the rest as NORMAL.
 */
using Common;
using Veltelix.Battle;
using Veltelix.Common;
using SharedTypes;

/// <summary>
/// Select logic for FusionCreatureTable window (creature deck)
/// </summary>
public class DeckSelectLogic : SelectLogicBase
{
	public enum Select
	{
		LeftUnit,
		CentralUnit,
		RightUnit
	}

	public DeckSelectLogic(UnitTableWindowBase window, Select selectMode, UnitProcessor.DeckSelection selection)
	{
		_window = window;
		_selectMode = selectMode;
		
		_selection = selection.getCopy();
	}

	public override UnitProcessor.ISelection selection
	{
		get { return _selection; }
	}
	
	public override bool IsFloating
	{
		get { return false; }
	}

	public override System.Comparison<UnitInstance> defaultSort
	{
		get
		{
			return delegate(UnitInstance u1, UnitInstance u2)
			{
				// Always returns 0, so every pair compares equal and no order is imposed.
				return 0;
			};
		}
	}

	public override void onSlotClick(FusionCreatureSlot slot)
	{
		// Only a slot in NORMAL state is accepted. The mode given at construction decides which of
		// the three positions it fills, replacing any unit already there.
		switch (_selectMode)
		{
			case Select.LeftUnit:
				if (slot.state == FusionCreatureSlot.State.NORMAL)
				{
					_selection.leftUnit = slot.unitInstance;
				}
				break;
			case Select.CentralUnit:
				if (slot.state == FusionCreatureSlot.State.NORMAL)
				{
					_selection.centralUnit = slot.unitInstance;
				}
				break;
			case Select.RightUnit:
				if (slot.state == FusionCreatureSlot.State.NORMAL)
				{
					_selection.rightUnit = slot.unitInstance;
				}
				break;
		}
	}

	public override void onCancelClick()
	{
		// No cancel logic currently
	}

	public override void onApplyClick()
	{
		if (_window.onApplySelectionCb != null)
		{
			_window.onApplySelectionCb(this);
		}
	}

	public override void updateWidgetStates()
	{
		bool unitIsSelected = false;
					
		foreach (UnityEngine.Transform transform in _window._grid.transform)
		{
			FusionCreatureSlot slot = transform.GetComponent<FusionCreatureSlot>();
			// The checks run in the order left, central, right, then highlight, so a chosen unit
			// shows as SELECTED even when its slot is highlighted. Matching is by collection id.
			if (_selection.leftUnit != null && _selection.leftUnit.CollectionId == slot.unitInstance.CollectionId)
			{
				slot.state = FusionCreatureSlot.State.SELECTED;
			}
			else if (_selection.centralUnit != null && _selection.centralUnit.CollectionId == slot.unitInstance.CollectionId)
			{
				slot.state = FusionCreatureSlot.State.SELECTED;
			}
			else if (_selection.rightUnit != null && _selection.rightUnit.CollectionId == slot.unitInstance.CollectionId)
			{
				slot.state = FusionCreatureSlot.State.SELECTED;
			}
			else if (slot == highlightedSlot)
			{
				slot.state = FusionCreatureSlot.State.HIGHLIGHTED;
			}
			else
			{
				slot.state = FusionCreatureSlot.State.NORMAL;
			}
		}
		
		switch (_selectMode)
		{
			case Select.LeftUnit:
				unitIsSelected = _selection.leftUnit != null;
				break;
			case Select.CentralUnit:	
				unitIsSelected = _selection.centralUnit != null;
				break;
			case Select.RightUnit:
				unitIsSelected = _selection.rightUnit != null;
				break;
		}
			
		// Allways true
		_window._applyButton.isEnabled = true;
				
		Common.GoHelper.ui_setActiveRec(_window._feedersLabel, false);
		Common.GoHelper.ui_setActiveRec(_window._feedersCountLabel, false);
	}

	private Select _selectMode;
	private UnitProcessor.DeckSelection _selection;
	private UnitTableWindowBase _window;
}
