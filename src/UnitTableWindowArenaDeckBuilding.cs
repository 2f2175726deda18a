using System;
using UnityEngine;

/**
 * Table of units to choose from.
 */
public class UnitTableWindowArenaDeckBuilding : UnitTableWindowBase {
	[SerializeField]
	private UIButton2 _closeDeckbuildingButton;

	[GameTagAttribute(
		Tag_UIForm.DeckBuilding_Slot01,
		Tag_UIForm.DeckBuilding_Slot02,
		Tag_UIForm.DeckBuilding_Slot03,
		Tag_UIForm.DeckBuilding_Slot04,
		Tag_UIForm.DeckBuilding_Slot05
	)]
	private FusionCreatureSlot[] sortedSlots {
		get {
			var slots = _grid.GetComponentsInChildren<FusionCreatureSlot>();
			// Comparison for display order of deck-building slots.
			Comparison<FusionCreatureSlot> predicate = (s1, s2) => {
				// both slots hold the same collection unit
				if(s1.unitInstance.CollectionId == s2.unitInstance.CollectionId && s1.unitInstance.CollectionId != -1)
					return 0;
				// if slot is invisible, put it at the end
				if (s1.enabled != s2.enabled)
					return s1.enabled ? -1 : 1;
				// in all other cases use predefined sort method
				return sortBy(s1.unitInstance, s2.unitInstance);
			};
			System.Array.Sort(slots, predicate);
			return slots;
		}
	}

	protected override void onInitEvents() {
		base.onInitEvents();
		registerEvent(EoUIRoot.EVT_DECKBUILDING_ENABLED);
		registerEvent(EoUIRoot.EVT_DECKBUILDING_DISABLED);
	}

	protected override void onAwake() {
		base.onAwake();
		// The close button reuses the reset handler, and the back input is bound to the same
		// button.
		_closeDeckbuildingButton.onAction += ()=>{_onResetButton(_closeDeckbuildingButton.gameObject);};
		bindInputEvent(InputEvent.ButtonBack, _closeDeckbuildingButton);
	}
}
