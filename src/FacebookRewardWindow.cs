using UnityEngine;

/// <summary>
/// Shows the reward the player got for connecting Facebook: its picture, and a button that closes
/// the window. Enqueue starts the task that asks the server for the reward and shows this window
/// with it.
/// </summary>
public class FacebookRewardWindow : UIWindow
{
	[SerializeField]
	private UITexture _image;

	[SerializeField]
	private UIButton2 _okButton;

	public SharedTypes.FBInvitesReward reward { get; set; }

	public static Logic.RequestFBRewardTask Enqueue()
	{
		Logic.RequestFBRewardTask task = new Logic.RequestFBRewardTask();
		GameCore.Session.TaskManager.addTask(task);
		return task;
	}

	protected override void onWindowShow()
	{
		if (reward != null)
			ImagesCache.SetUITextureAndSize(_image, ImagesCache.Instance.GetImage(reward.imageLinkId));
	}

	protected override void onAwake()
	{
		_okButton.onAction = () => { hide(WindowMode.Animated); };
		bindInputEvent(InputEvent.ButtonBack, _okButton);
	}
}
