using UnityEngine;

/// <summary>
/// The debriefing shown when a location is completed; its OK button (or Back) closes it.
/// </summary>
public class LocationSuccessDebriefingWindow : UIWindow
{
	[SerializeField]
	private UIButton2 _okButton;

	protected override void onAwake()
	{
		_okButton.onAction = () => { hide(WindowMode.Animated); };
		bindInputEvent(InputEvent.ButtonBack, _okButton);
	}
}
