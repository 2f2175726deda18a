using UnityEngine;

/// <summary>
/// The reward of a Google Play quest the player completed: its picture, and a button that takes
/// it (as a purchase of the reward's goods) and closes the window. Back closes it without taking
/// the reward.
/// </summary>
public class GoogleQuestRewardWindow : UIWindow
{
    [SerializeField]
    private UITexture _image;
    [SerializeField]
    private UIButton2 _acceptButton;
    [SerializeField]
    private UIButton2 _closeButton;

    public SharedTypes.GoogleQuestReward reward { get; set; }
    public Logic.GoogleQuestsRewardsBundleRequestLogicTask RequestTask { get; set; }

    public string imageUrl
    {
        set { ImagesCache.SetUITextureAndSize(_image, ImagesCache.Instance.GetImage(value)); }
    }

    private void _onAccept()
    {
        if (reward != null && RequestTask != null)
        {
            GameCore.Session.TaskManager.addTask(new Logic.GoogleRewardAcceptLogicTask(reward, RequestTask));
            Social.GooglePlaySocialPlugin.claimQuest(reward.questId);
        }
        hide(WindowMode.Animated);
    }

    protected override void onAwake()
    {
        _acceptButton.onAction = _onAccept;
        _closeButton.onAction = () => { hide(WindowMode.Animated); };
        bindInputEvent(InputEvent.ButtonBack, _closeButton);
    }
}
