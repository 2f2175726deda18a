/*
 * Adapts the arena deck picker for a boss mission. The candidate units come from the army
 * generated for the mission instead of the player's collection, and no unit is filtered out. Every
 * slot is shown as a model preview, and the feeder labels are hidden.
 */
using System.Collections.Generic;
using Common;
using Veltelix.Battle;
using SharedTypes;

/// <summary>
/// Arena deck builder boss portion for v2.5
/// </summary>
public class ArenaBossDeckSelectLogic : ArenaDeckSelectLogic
{
	public ArenaBossDeckSelectLogic(
		UnitTableWindowBase window,
		ArenaMain arena,
		Unit unit,
		GameMission mission) : base(window, arena, unit)
	{
		_mission = mission;
	}
	
	private GameMission _mission;

	public override void onSlotClick(FusionCreatureSlot slot)
	{
			// Unlike the base class, a click is reported whatever the slot's state, and the slot's
			// UnitId is passed for the current position.
			onUnitSelected(unitPos, slot.unitInstance.UnitId);
	}

	public override void updateWidgetStates()
	{
		foreach (UnityEngine.Transform transform in _window._grid.transform)
		{
			FusionCreatureSlot slot = transform.GetComponent<FusionCreatureSlot>();
			slot.state = FusionCreatureSlot.State.MODEL_PREVIEW;
		}

		if (_window._feedersLabel != null)
		{
			Common.GoHelper.ui_setActiveRec(_window._feedersLabel, false);
		}

		if (_window._feedersCountLabel != null)
		{
			Common.GoHelper.ui_setActiveRec(_window._feedersCountLabel, false);
		}
	}

	public override bool defaultFilter(UnitInstance unit)
	{
		return true;
	}

	public override IEnumerable<UnitInstance> units
	{
		get
		{
			return ArmyGenerator.createGeneratorForMission(_mission).allUnits;
		}
	}
}
