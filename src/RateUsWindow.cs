/*
 * Shows a localized prompt asking the player to rate the game, with three buttons that each record
 * a choice in UserData.Stats.RateUsState and then hide the window with animation. Rate and Never
 * both set Active to false, and Rate also opens the store URL. Later leaves Active unchanged and
 * only resets the prompt counter.
 */
using UnityEngine;

public class RateUsWindow : UIWindow
{
    [SerializeField]
    private UILabel _rateButtonLabel;
    [SerializeField]
    private UILabel _remindLaterButtonLabel;
    [SerializeField]
    private UILabel _neverRemindButtonLabel;
    [SerializeField]
    private UILabel _text;
    [SerializeField]
    private UIButton2 _rateButton;
    [SerializeField]
    private UIButton2 _remindLaterButton;
    [SerializeField]
    private UIButton2 _neverRemindButton;
    [SerializeField]
    private UITexture _image;
    private const string _rate_us_url = "market://details?id=com.fenbenix.etherlords";
    public string textureId
    {
        set
        {
            ImagesCache.SetUITextureAndSize(_image, ImagesCache.Instance.GetImage(value));
        }
    }

    private void _removeTask()
    {
    }

    private void onRate()
    {
        UserData.Stats.RateUsState.Active = false;
        Application.OpenURL(_rate_us_url);
        Debug.Log("Rate");
        hide(WindowMode.Animated);
        _removeTask();
    }

    private void onLater()
    {
        // Later does not touch Active. It only sets promptedCount back to 0.
        UserData.Stats.RateUsState.promptedCount = 0;
        Debug.Log("Rate delayed");
        hide(WindowMode.Animated);
        _removeTask();
    }

    private void onNever()
    {
        UserData.Stats.RateUsState.Active = false;
        Debug.Log("Never");
        hide(WindowMode.Animated);
        _removeTask();
    }

    protected override void onAwake()
    {
        // The texts and button handlers are set up once in onAwake, not each time the window is
        // shown.
        _text.text = Veltelix.Common.TextStorage.GetText("RateUsWindow_Message");

        _rateButtonLabel.text = Veltelix.Common.TextStorage.GetText("RateUsWindow_Rate");
        _remindLaterButtonLabel.text = Veltelix.Common.TextStorage.GetText("RateUsWindow_Later");
        _neverRemindButtonLabel.text = Veltelix.Common.TextStorage.GetText("RateUsWindow_Never");

        _rateButton.onAction = () => { onRate(); };
        _remindLaterButton.onAction = () => { onLater(); };
        _neverRemindButton.onAction = () => { onNever(); };

        // The back button is bound to the Later button, so dismissing with back resets the counter
        // and does not switch the prompt off.
        bindInputEvent(InputEvent.ButtonBack, _remindLaterButton);
    }
}
