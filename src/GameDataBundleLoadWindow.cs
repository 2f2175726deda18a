using UnityEngine;

/// <summary>
/// Tells the player that new game data is out. The download button sets started, which lets
/// DataBundleVersionMismatchHandler load the data while the window stays up; the close button (or
/// Back) closes the window without loading.
/// </summary>
public class GameDataBundleLoadWindow : UIWindow
{
	[SerializeField]
	private UIButton2 _downloadButton;

	[SerializeField]
	private UIButton2 _closeButton;

	public bool started { get; set; }

	protected override void onAwake()
	{
		_downloadButton.onAction = () => { started = true; };
		_closeButton.onAction = () => { hide(WindowMode.Animated); };
		bindInputEvent(InputEvent.ButtonBack, _closeButton);
	}
}
