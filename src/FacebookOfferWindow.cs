using UnityEngine;

/// <summary>
/// Offers the reward for connecting Facebook: the reward's picture, a connect button that starts
/// the Facebook connection (SocialConnectWindow) and a close button. Back closes it.
/// </summary>
public class FacebookOfferWindow : UIWindow
{
	[SerializeField]
	private UITexture _image;

	[SerializeField]
	private UIButton2 _connectButton;

	[SerializeField]
	private UIButton2 _closeButton;

	public SharedTypes.FBInvitesReward fbConnectReward { get; set; }

	protected override void onWindowShow()
	{
		if (fbConnectReward != null)
			ImagesCache.SetUITextureAndSize(_image, ImagesCache.Instance.GetImage(fbConnectReward.imageLinkId));
	}

	private void _onConnect()
	{
		hide(WindowMode.Animated);
		// Once connected, the open windows check again what they offer (the map's Facebook button
		// goes).
		EoUIRoot.get<SocialConnectWindow>().show("fb", EoUIRoot.fireUpdateEvent);
	}

	protected override void onAwake()
	{
		_connectButton.onAction = _onConnect;
		_closeButton.onAction = () => { hide(WindowMode.Animated); };
		bindInputEvent(InputEvent.ButtonBack, _closeButton);
	}
}
