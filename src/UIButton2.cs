using UnityEngine;

/// <summary>
/// Form button whose click calls onAction. Press, release, click and enable/disable play the form
/// events of the same names, so the button's look and sounds come from its UIWindowAnimation and
/// UIWindowSound components. A disabled button takes no clicks.
/// </summary>
public class UIButton2 : UIButtonBase
{
	protected static readonly UIForm.Event
		FORM_EVENT_PRESS = UIForm.Event.get("press"),
		FORM_EVENT_RELEASE = UIForm.Event.get("release"),
		FORM_EVENT_CLICK = UIForm.Event.get("click"),
		FORM_EVENT_ENABLE = UIForm.Event.get("enable"),
		FORM_EVENT_DISABLE = UIForm.Event.get("disable");

	public System.Action onAction;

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
			queueAnimation(_isEnabled ? FORM_EVENT_ENABLE : FORM_EVENT_DISABLE);
		}
	}

	protected override void onInitEvents()
	{
		registerEvent(FORM_EVENT_PRESS);
		registerEvent(FORM_EVENT_RELEASE);
		registerEvent(FORM_EVENT_CLICK);
		registerEvent(FORM_EVENT_ENABLE);
		registerEvent(FORM_EVENT_DISABLE);
	}

	protected override void onPressInternal()
	{
		if (!_isEnabled)
			return;

		// The queue is cleared first so the press animation starts at once.
		clearAnimationQueue();
		queueAnimation(FORM_EVENT_PRESS);
	}

	protected override void onReleaseInternal()
	{
		if (_isEnabled)
			queueAnimation(FORM_EVENT_CLICK);
	}

	protected override void onMoveOffInternal()
	{
		if (_isEnabled)
			queueAnimation(FORM_EVENT_RELEASE);
	}

	protected override void onActionInternal()
	{
		if (_isEnabled && onAction != null)
			onAction();
	}

	/// <summary>
	/// Sets the enabled flag and shows its look at once, without animating.
	/// </summary>
	protected void setEnabledSampled(bool enabled)
	{
		_isEnabled = enabled;
		sampleAnimation(_isEnabled ? FORM_EVENT_ENABLE : FORM_EVENT_DISABLE, SampleMethod.LastFrame);
	}
}
