using Logic;
using UnityEngine;
using Veltelix.Common;

/// <summary>
/// The login screen shown after a logout: the player logs in through Facebook, through the
/// platform's game service or as a guest. A successful login starts the authorization with the
/// game's init and closes the window; a failed one shows its error and leaves the choice open.
/// </summary>
public class LoginWindow : UIWindow
{
	[SerializeField]
	private UIButton2 _fbButton;

	[SerializeField]
	private UIButton2 _platformButton;

	[SerializeField]
	private UIButton2 _guestButton;

	private SocialNetworkLoginTask _task;

	private void _startTask(string prefix)
	{
		// A login is already under way: the buttons wait for it.
		if (_task != null)
			return;

		_task = new SocialNetworkLoginTask(prefix, SocialNetworkLoginTask.TaskType.Reg);
		GameCore.Session.TaskManager.addTask(_task);
	}

	protected override void onWindowUpdate()
	{
		if (_task == null || !_task.finished)
			return;

		SocialNetworkLoginTask task = _task;
		_task = null;

		if (task.succeeded)
		{
			GameCore.Session.AuthManager.StartAuth(AuthManager.Type.AUTH_WITH_INIT);
			hide(WindowMode.Animated);
		}
		else
		{
			UIMessageBox errorWindow = EoUIRoot.get<UIMessageBox>();
			errorWindow.setContent(TextStorage.GetText(task.error), TextStorage.GetText("ok_button"), string.Empty,
				() => errorWindow.hide(WindowMode.Animated));
			GameCore.Session.TaskManager.addTask(new ShowWindowTask(errorWindow));
		}
	}

	protected override void onAwake()
	{
		_fbButton.onAction = () => _startTask("fb");
		_platformButton.onAction = () => _startTask(SharedTypes.SocialType.SOC_PREFIX_CUR_GAME_PLATFORM);
		_guestButton.onAction = () => _startTask("guest");
	}
}
