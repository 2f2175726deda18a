using UnityEngine;
using Veltelix.Battle;
using Veltelix.BattleLogic;

/// <summary>
/// Battle panel of the player's side: one slot per unit position, whose tap casts that unit's
/// special ability, and the etherlord's hand button, whose tap casts the hero ability.
/// </summary>
public class AbilityPanel : UIWindow
{
	/// <summary>
	/// Slot i stands for UnitPos i.
	/// </summary>
	[SerializeField]
	[GameTag(Tag_UIForm.AbilityPanel_Slot1, Tag_UIForm.AbilityPanel_Slot2, Tag_UIForm.AbilityPanel_Slot3)]
	private AbilitySlot[] _slots;

	[SerializeField]
	[GameTag(Tag_UIForm.AbilityPanel_EtherlordsHand)]
	private UIButtonSwitch _etherlordsHandButton;

	private ArenaMain _arena;
	private bool _playerTurn;

	public void show(ArenaMain arena)
	{
		_arena = arena;
		_playerTurn = false;
		show(WindowMode.Animated);
		updateUnits();
	}

	/// <summary>
	/// Shows the panel at once so it is laid out before the battle shows it.
	/// </summary>
	public void preparePanel()
	{
		show(WindowMode.NotAnimated);
	}

	public void hidePanel()
	{
		if (!isIdle())
			hide(WindowMode.Animated);
	}

	/// <summary>
	/// Puts each slot on the player's unit at its position; a slot is enabled in the player's turn
	/// while that unit can cast: alive, not stunned, and the hero has the mana.
	/// </summary>
	public void updateUnits()
	{
		updateAllSlots(!_playerTurn);
	}

	/// <summary>
	/// As updateUnits, but with disabled set no slot takes a tap: the arena calls it every frame
	/// outside the player's turn, so a tap then queues no action into the other side's turn.
	/// </summary>
	public void updateAllSlots(bool disabled)
	{
		if (_arena == null || _arena.Agressor == null)
			return;

		BattleHero hero = _arena.Agressor;
		for (int i = 0; i < _slots.Length; i++)
		{
			Unit unit = hero.GetUnit((UnitPos)i);
			_slots[i].set(unit);
			_slots[i].isEnabled = !disabled && unit != null && !unit.IsDead && !unit.HasCondition(UnitCondition.Stun)
			                      && hero.Mana >= BattleSettings.Mana.AbilityCost;
		}
	}

	/// <summary>
	/// The slots open when the player's turn begins and close when it ends.
	/// </summary>
	public void onRoundSystemStateChanged(RoundState state)
	{
		_playerTurn = state == RoundState.PlayerTurn;
		updateUnits();
	}

	/// <summary>
	/// Once the battle is over no slot and not the etherlord's hand takes a tap.
	/// </summary>
	public void onBattleFinished()
	{
		_playerTurn = false;
		updateUnits();
		SetEtherlordsHandEnabled(false);
	}

	/// <summary>
	/// Acts as a tap on the slot that shows unit, if that slot takes taps now.
	/// </summary>
	public void emulateClick(Unit unit)
	{
		foreach (AbilitySlot slot in _slots)
		{
			if (slot.unit == unit && slot.isEnabled)
				_onSlotPress(slot);
		}
	}

	/// <summary>
	/// The slots follow the units, so after a swap each slot shows the unit now at its position.
	/// </summary>
	public void onUnitMove(UnitPos pos1, UnitPos pos2)
	{
		updateUnits();
	}

	public void onAbilityUsingStarted(Unit caster, bool special)
	{
		if (caster.Side != UnitSide.Agressor || !special)
			return;

		_slots[(int)caster.Position].playUse();
	}

	/// <summary>
	/// Places a charge effect on the slot of the unit at position.
	/// </summary>
	public void showGlyphEffect(GameObject effect, UnitPos position)
	{
		Transform slot = _slots[(int)position].transform;
		effect.transform.parent = slot;
		effect.transform.localPosition = Vector3.zero;
		foreach (Transform child in effect.GetComponentsInChildren<Transform>(true))
			child.gameObject.layer = slot.gameObject.layer;
	}

	public void SetEtherlordsHandActive(bool active)
	{
		ui_setActiveRec(_etherlordsHandButton, active);
	}

	public void SetEtherlordsHandEnabled(bool enabled)
	{
		_etherlordsHandButton.isEnabled = enabled;
	}

	protected override void onAwake()
	{
		foreach (AbilitySlot slot in _slots)
		{
			slot.onPress += _onSlotPress;
		}
		_etherlordsHandButton.onAction += _onEtherlordsHandClick;
	}

	private void _onSlotPress(AbilitySlot slot)
	{
		if (_arena == null || slot.unit == null)
			return;

		if (_arena.UseSpecialAbility(slot.unit))
			updateUnits();
	}

	private void _onEtherlordsHandClick()
	{
		if (_arena != null && _arena.UseHeroAbility())
			SetEtherlordsHandActive(false);
	}
}
