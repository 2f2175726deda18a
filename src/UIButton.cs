using UnityEngine;

/// <summary>
/// Form button whose clicks the window takes through getEventListener(button). The button itself
/// plays its press and release look on the presses it gets, and a disabled button turns its
/// collider off so that no touch reaches it.
/// </summary>
[RequireComponent(typeof(UnityEngine.BoxCollider))]
public class UIButton : UIForm
{
	public static readonly UIForm.Event
		EVT_BTN_PRESS_PLAY = UIForm.Event.get("press"),
		EVT_BTN_RELEASE_PLAY = UIForm.Event.get("release"),
		EVT_BTN_ENABLE = UIForm.Event.get("enable"),
		EVT_BTN_DISABLE = UIForm.Event.get("disable");

	[SerializeField]
	private bool _isEnabled = true;

	public bool isEnabled
	{
		get { return _isEnabled; }
		set
		{
			if (_isEnabled == value)
				return;

			_isEnabled = value;
			_applyCollider();
			queueAnimation(_isEnabled ? EVT_BTN_ENABLE : EVT_BTN_DISABLE);
		}
	}

	protected override void onInitEvents()
	{
		registerEvent(EVT_BTN_PRESS_PLAY);
		registerEvent(EVT_BTN_RELEASE_PLAY);
		registerEvent(EVT_BTN_ENABLE);
		registerEvent(EVT_BTN_DISABLE);
	}

	protected override void onAwake()
	{
		_applyCollider();
	}

	private void _applyCollider()
	{
		if (collider != null)
			collider.enabled = _isEnabled;
	}

	/// <summary>
	/// Presses are dropped while the button is disabled, its form is locked or it is inactive, as
	/// UIFormEventListener drops them.
	/// </summary>
	void OnPress(bool isPressed)
	{
		if (!_isEnabled || isLocked || !ui_isActive(this))
			return;

		if (isPressed)
		{
			// The queue is cleared first so the press look starts at once.
			clearAnimationQueue();
			queueAnimation(EVT_BTN_PRESS_PLAY);
		}
		else
		{
			queueAnimation(EVT_BTN_RELEASE_PLAY);
		}
	}
}
