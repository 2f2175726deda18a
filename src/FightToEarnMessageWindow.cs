using UnityEngine;

/// <summary>
/// Tells the player that the block cannot be recycled now and that battles earn what it takes;
/// its OK button (or Back) closes it.
/// </summary>
public class FightToEarnMessageWindow : UIWindow
{
	[SerializeField]
	private UIButton2 _okButton;

	protected override void onAwake()
	{
		_okButton.onAction = () => { hide(WindowMode.Animated); };
		bindInputEvent(InputEvent.ButtonBack, _okButton);
	}
}
