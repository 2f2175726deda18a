/*
 * Renders one Facebook invite reward row with three parts: an image if one is already cached, the
 * localized required invite count, and an accept button. The button's state depends on whether the
 * reward id is already accepted and on the server's successful-invite count. setContent runs the
 * three setters, while onEvent refreshes only the button on updateGUIEvent and only while the row
 * is active and not removed. Accepting queues an FBRewardAcceptLogicTask with the reward and the
 * server response that the rows share.
 */
using UnityEngine;
using Common;
using System;
using System.Linq;
using Extensions;
using Veltelix.Common;

public class InviteFriendsNode : ScrollableListNode<InviteRewardData> 
{
    #region SERIALIZE FIELD

    [SerializeField]
    UITexture _imageTexture;

    [SerializeField]
    UILabel _friendCounterLabel;

    [SerializeField]
    UIButton2 _acceptButton;

    [SerializeField]
    GameObject _canAcceptMark;

    [SerializeField]
    UILabel _acceptButtonLabel;

    [SerializeField]
    int _height;
    #endregion


    /// <summary>
    /// Row height is fixed by the serialized _height.
    /// </summary>
    public override int height
    {
        get
        {
            return _height;
        }
        protected set 
        {
            _height = value;
        }
    }

    void _setImage()
    {
        var reward = linkToData.Value.reward;
        var langKey = Veltelix.Common.TextStorage.Language.GetLanguageKey();

        // The image shows only when the reward has an image id and ImagesCache already holds it;
        // otherwise the texture is hidden.
        if (!string.IsNullOrEmpty(reward.imageLinkId))
        {
            var image = ImagesCache.Instance.GetImage(reward.imageLinkId);
            if (image != null)
            {
                _imageTexture.ui_setActiveRec(true);
                ImagesCache.SetUITextureAndSize(_imageTexture, image);
                return;
            }
        }

        _imageTexture.ui_setActiveRec(false);
    }

    void _setCounter()
    {
        if (_friendCounterLabel == null)
        {
            return;
        }

        var reward = linkToData.Value.reward;

        _friendCounterLabel.applyLocalizeDefault(reward.count);
    }

    void _setButtonState()
    {
        var reward = linkToData.Value.reward;

        // An accepted reward shows a disabled button with the accepted text and no mark. Example:
        // with reward count 5, 3 successful invites hide the button, while 5 enable it and show
        // the mark.
        if (UserData.Stats.acceptedFbInviteRewards.Contains(reward.id))
        {
            _acceptButton.isEnabled = false;
            _acceptButton.gameObject.SetActive(true);
            _acceptButtonLabel.text = Veltelix.Common.TextStorage.GetText("invite_reward_accepted");
            _canAcceptMark.gameObject.SetActive(false);
        }
        else if (linkToData.Value.serverResponse.successfulInvitesCount >= reward.count)
        {
            _acceptButton.isEnabled = true;
            _acceptButton.gameObject.SetActive(true);
            _acceptButtonLabel.text = Veltelix.Common.TextStorage.GetText("invite_reward_accept");
            _canAcceptMark.gameObject.SetActive(true);
        }
        else
        {
            _acceptButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// All setters read linkToData, not data, so the link must already be set.
    /// </summary>
    public override void setContent(InviteRewardData data)
    {
        _setImage();
        _setCounter();
        _setButtonState();
    }

    protected override void onDisable()
    {
        // Releases the texture reference when the row is disabled.
        _imageTexture.mainTexture = null;
    }

    protected override void onEvent(UIForm.Event evt, params object[] args)
    {
        if (gameObject.activeInHierarchy 
            && linkToData != null
            && !linkToData.Value.removed
            && evt == UIForm.Event.updateGUIEvent)
        {
            _setButtonState();
        }
    }

    protected override void onAwake()
    {
        // Assignment replaces any earlier handler; the reward and response are read at click time,
        // so a reused row accepts its current reward.
        _acceptButton.onAction = (() => 
            {
                var reward = linkToData.Value.reward;
                var rewardBundle = linkToData.Value.serverResponse;

                GameCore.Session.TaskManager.addTask(new Logic.FBRewardAcceptLogicTask(reward, rewardBundle));
            });
    }
}
