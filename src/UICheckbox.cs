using UnityEngine;

/// <summary>
/// Form checkbox: a press and release on it turns it over, and setChecked sets it from code. Each
/// change plays the "checked" or "unchecked" form event and is handed to onStateChange with its
/// source. Boxes under one radio group root are exclusive: checking one unchecks the others (they
/// are told nothing), and unless the option can be none a checked box of a group is not turned off
/// by a press.
/// </summary>
[RequireComponent(typeof(UnityEngine.BoxCollider))]
public class UICheckbox : UIForm
{
	/// <summary>
	/// Where a change came from. The windows name the user's own press by three names (User,
	/// Manual, Select); all three are the same source.
	/// </summary>
	public enum Source
	{
		Script,
		User,
		Manual = User,
		Select = User,
	}

	public delegate void OnStateChange(bool state, Source source);

	protected static readonly UIForm.Event
		FORM_EVENT_CHECKED = UIForm.Event.get("checked"),
		FORM_EVENT_UNCHECKED = UIForm.Event.get("unchecked"),
		FORM_EVENT_ENABLE = UIForm.Event.get("enable"),
		FORM_EVENT_DISABLE = UIForm.Event.get("disable");

	public OnStateChange onStateChange;

	[SerializeField]
	private bool _isChecked;

	[SerializeField]
	private bool _isEnabled = true;

	[SerializeField]
	private Transform _radioGroupRoot;

	[SerializeField]
	private bool _optionCanBeNone;

	public bool isChecked
	{
		get { return _isChecked; }
	}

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
	/// Sets the state from code; with notify the change reaches onStateChange as Script. Setting
	/// the state it has changes nothing.
	/// </summary>
	public void setChecked(bool state, bool notify = true)
	{
		_set(state, Source.Script, notify);
	}

	protected override void onInitEvents()
	{
		registerEvent(FORM_EVENT_CHECKED);
		registerEvent(FORM_EVENT_UNCHECKED);
		registerEvent(FORM_EVENT_ENABLE);
		registerEvent(FORM_EVENT_DISABLE);
	}

	/// <summary>
	/// The release of a press turns the box over. Presses are dropped while the box is disabled,
	/// its form is locked or it is inactive.
	/// </summary>
	void OnPress(bool isPressed)
	{
		if (isPressed || !_isEnabled || isLocked || !ui_isActive(this))
			return;

		if (_isChecked && _radioGroupRoot != null && !_optionCanBeNone)
			return;

		_set(!_isChecked, Source.User, true);
	}

	private void _set(bool state, Source source, bool notify)
	{
		if (_isChecked == state)
			return;

		// The others of the group are turned off first, so the listeners of this box see the group
		// as it ends up.
		if (state && _radioGroupRoot != null)
		{
			foreach (UICheckbox other in _radioGroupRoot.GetComponentsInChildren<UICheckbox>(true))
				if (other != this && other._radioGroupRoot == _radioGroupRoot)
					other._set(false, Source.Script, false);
		}

		_isChecked = state;
		queueAnimation(_isChecked ? FORM_EVENT_CHECKED : FORM_EVENT_UNCHECKED);

		if (notify && onStateChange != null)
			onStateChange(state, source);
	}
}
