/*
 * Lets the player choose which unit receives the passive ability from the current debriefing data,
 * inside a unit-table window. Clicking a normal slot opens a PassiveAbilityChangeWindow comparing
 * the unit before and after the ability is set. Apply stores that unit in the selection, reports
 * it through the window callback and runs a transition coroutine that hides both windows. Sell
 * grants the orb ether reward and hides both windows. Until a choice is applied,
 * updateWidgetStates puts every grid slot in the normal state and hides the apply button, bottom
 * panel and feeder labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using UnityEngine;


public class MgBonusSelectLogic : SelectLogicBase 
{
	private UnitProcessor.MgBonusSelection _selection;
	private UnitTableWindowBase _window;
    private bool _selected;

    private FusionCreatureSlot _lastSlotClicked;

	public MgBonusSelectLogic(UnitTableWindowBase window, UnitProcessor.MgBonusSelection selection) 
	{
		_window = window;
		_selection = selection.getCopy();
	}

	public override UnitProcessor.ISelection selection 
	{
		get { return _selection; }
	}

	public override bool IsFloating {
		get { return false; }
	}

	public override Comparison<UnitInstance> defaultSort {
		get {
			return _sortForBaseUnit;
		}
	}

    private int _sortForBaseUnit(UnitInstance ui1, UnitInstance ui2)
    {
        // Units in the deck sort first. If ui1 is in the deck and ui2 is not, 0 - 1 = -1, so ui1
        // comes first; two units with the same deck status give 0.
        int res = (ui1.IsInDeck ? 0 : 1) - (ui2.IsInDeck ? 0 : 1);
        return res;
    }


    private IEnumerator _transitionEffectCrt(PassiveAbilityChangeWindow dialogWindow, FusionCreatureSlot slot)
    {
        // The unit is stored before the callback runs, so the callback sees the chosen unit.
        _selection.unit = slot.unitInstance;
        _window.onApplySelectionCb(this);

        // Setting this makes updateWidgetStates return early, so the slots are not reset while the
        // transition plays.
        _selected = true;

        //play ability transition
        float duration = dialogWindow.playAbilityTransition(slot.passiveAbilityPos);

        UnitTableWindowDefault window = _window as UnitTableWindowDefault;
        if(window != null)
        {
            window.playPassiveAbilEffect(slot);
        }

        // The slot keeps its old look until the transition has run for its full duration.
        yield return new WaitForSeconds(duration);

        //change texture
        slot.setContent(slot.unitInstance);

        yield return new WaitForSeconds(dialogWindow.skillTransitionDelayAfter);
        _window.hide(UIWindow.WindowMode.Animated);
        dialogWindow.hide(UIWindow.WindowMode.Animated);
    }

	public override void onSlotClick(FusionCreatureSlot slot) 
	{
        if (slot.state == FusionCreatureSlot.State.NORMAL)
        {
            PassiveAbility newSkill = UserData.GetCurrentDebriefingData().ability;
            UnitInstance selected = slot.unitInstance;
            UnitInstance updated = selected.Clone();
            updated.SetMetagameAbility(newSkill);

            // Turns color inheritance back on for the previous slot, so only the latest clicked
            // slot has inheritColor set to false.
            if(_lastSlotClicked)
                _lastSlotClicked.inheritColor = true;

            slot.inheritColor = false;
            _lastSlotClicked = slot;

            //instead of attaching action to Apply/Sell-button, we are setting it there
            PassiveAbilityChangeWindow dialogWindow = EoUIRoot.get<PassiveAbilityChangeWindow>();
			// The before value is the slot's own unit; the after value is a clone that holds the
			// new ability.
			dialogWindow.beforeUnit = selected;
            dialogWindow.afterUnit = updated;
            dialogWindow.mode = PassiveAbilityChangeWindow.Mode.PreviewWithUnit;
			// Each click replaces both handlers, so they act on the most recently clicked slot.
			dialogWindow.onApply = () => {_window.StartCoroutine(_transitionEffectCrt(dialogWindow, slot));};
			dialogWindow.onSell = () => {
				UserData.MgOrbEtherReward();
				_window.hide(UIWindow.WindowMode.Animated);
				dialogWindow.hide(UIWindow.WindowMode.Animated);
			};
			dialogWindow.show(UIWindow.WindowMode.Animated);
        }
	}

	public override void onCancelClick() {
	}

	public override void onApplyClick() {
		if (_window.onApplySelectionCb != null)
			_window.onApplySelectionCb(this);
	}

	public override void updateWidgetStates() {
        if (_selected)
            return;

        PassiveAbility newSkill = UserData.GetCurrentDebriefingData().ability;
        foreach (Transform item in _window._grid.transform)
        {
            FusionCreatureSlot fusionSlot = item.GetComponent<FusionCreatureSlot>();
            fusionSlot.state = FusionCreatureSlot.State.NORMAL;
        }

        GoHelper.ui_setActiveRec(_window._applyButton, false);
        GoHelper.ui_setActiveRec(_window._bottomPanel, false);
        GoHelper.ui_setActiveRec(_window._feedersLabel, false);
        GoHelper.ui_setActiveRec(_window._feedersCountLabel, false);
    }
    
}
