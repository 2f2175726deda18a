/*
 * Shows every unit definition as a model preview, except temporary and boss entries.
 * updateWidgetStates sets each slot to preview state, labels it with the unit name and hides the
 * bottom panel, apply button and feeder labels. Clicking a preview slot stores its unit in
 * unitInstance, reports it through the window callback and hides the window. The selection
 * property is null, so the choice is read from unitInstance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Veltelix.Battle;
using Veltelix.BattleLogic;
using Common;
using UnityEngine;

public class ModelViewerSelectLogic : SelectLogicBase {

	private UnitTableWindowBase _window;
	private bool _selected;
	public UnitInstance unitInstance;

	public ModelViewerSelectLogic(UnitTableWindowBase window) {
		_window = window;
	}

	public override UnitProcessor.ISelection selection {
		get { return null; }
	}

	public override bool IsFloating {
		get { return false; }
	}

	public override Comparison<UnitInstance> defaultSort {
		get { return UnitTableWindowBase.sortByType; }
	}

	public override IEnumerable<UnitInstance> units {
		get {
			// A new list is built on every access, with each unit at its data's initial level and
			// the common variation.
			List<UnitInstance> list = new List<UnitInstance>();
			foreach (UnitData data in StorageBase<UnitData>.Instance.Items) {
				if (data.DevStatus == UnitDevStatus.Temporary || data.DevStatus == UnitDevStatus.Boss)
					continue;
				list.Add(
					UnitInstance.CreateNotForCollection(
						data.Id,
						data.InitialLevel,
						UnitVariation.Common, true, false
					)
				);
			}
			return list;
		}
	}

	public override void onSlotClick(FusionCreatureSlot slot) {
		if (slot.state == FusionCreatureSlot.State.MODEL_PREVIEW) {
			// The unit is set before the callback so the callback can read it.
			unitInstance = slot.unitInstance;
			_window.onApplySelectionCb(this);
			_window.hide(UIWindow.WindowMode.Animated);
			_selected = true;
		}
	}

	public override void onCancelClick() {
	}

	public override void onApplyClick() {
		if (_window.onApplySelectionCb != null)
			_window.onApplySelectionCb(this);
	}

	public override void updateWidgetStates() {
		// Once a model has been picked, slot states are left as they are.
		if (_selected)
			return;
		GoHelper.ui_setActiveRec(_window._bottomPanel, false);
		foreach (var item in _window._grid.transform) {
			FusionCreatureSlot fusionSlot = ((Transform)item).GetComponent<FusionCreatureSlot>();
			fusionSlot.state = FusionCreatureSlot.State.MODEL_PREVIEW;
			fusionSlot.SetLevelLabelText(fusionSlot.unitInstance.UnitData.Name);
		}
		GoHelper.ui_setActiveRec(_window._applyButton, false);
		GoHelper.ui_setActiveRec(_window._feedersLabel, false);
		GoHelper.ui_setActiveRec(_window._feedersCountLabel, false);
	}
}
