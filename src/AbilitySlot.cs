using UnityEngine;
using Veltelix.Battle;

/// <summary>
/// One slot of the battle ability panel: shows the special ability of the player's unit at the
/// slot's position and reports a tap through onPress. A disabled slot takes no taps.
/// </summary>
public class AbilitySlot : UIForm
{
	private static readonly UIForm.Event
		FORM_EVENT_ENABLE = UIForm.Event.get("enable"),
		FORM_EVENT_DISABLE = UIForm.Event.get("disable"),
		FORM_EVENT_USE = UIForm.Event.get("use");

	[SerializeField] private UISprite _icon;

	private bool _isEnabled = true;

	public Unit unit { get; private set; }

	public System.Action<AbilitySlot> onPress;

	public bool isEnabled
	{
		get { return _isEnabled; }
		set
		{
			if (_isEnabled == value)
				return;

			_isEnabled = value;
			queueAnimation(_isEnabled ? FORM_EVENT_ENABLE : FORM_EVENT_DISABLE);
		}
	}

	/// <summary>
	/// A null or dead unit hides the slot.
	/// </summary>
	public void set(Unit slotUnit)
	{
		unit = slotUnit;
		bool visible = unit != null && !unit.IsDead;
		ui_setActiveRec(this, visible);
		if (visible && _icon != null)
			_icon.spriteName = unit.SpecialAbility.Icon;
	}

	public void playUse()
	{
		queueAnimation(FORM_EVENT_USE);
	}

	protected override void onInitEvents()
	{
		registerEvent(FORM_EVENT_ENABLE);
		registerEvent(FORM_EVENT_DISABLE);
		registerEvent(FORM_EVENT_USE);
	}

	protected override void onAwake()
	{
		getEventListener().onClick += delegate(GameObject go)
		{
			if (_isEnabled && onPress != null)
				onPress(this);
		};
	}
}
