/*
 * Fills one friend-list row from FriendListData. The small panel is always filled; the big panel
 * is filled too when it exists. Both get the friend's info, avatar and gift-button state. Because
 * the big panel can be added after content and avatar arrive, the node caches the last info and
 * avatar outcome and replays them in OnBigPanelAdded; onDisable clears that cache. Sending a gift
 * calls the social manager, bumps the shared gift restrictions (counter and gifted-friend set) and
 * notifies the parent FriendList, which also handles removal. The gift button is enabled only
 * while the counter is below maxGifts and this friend is not in the gifted set.
 */
using UnityEngine;
using Extensions;

public class InGameFriendNode : PlayerListNodeBase<FriendListData, FriendListNodePanel>
{
    #region SERIALIZE FIELD

    [SerializeField]
    UILabel _giftsSentLabel;

    #endregion

    #region PRIVATE FIELDS
    /// <summary>
    /// Last friend info shown, replayed into a big panel that gets added later.
    /// </summary>
    SharedTypes.FriendInfo _bigPanelContent;
    /// <summary>
    /// Last successfully loaded avatar, replayed into a later big panel.
    /// </summary>
    Texture2D _bigPanelAvatar;
    /// <summary>
    /// True when the last avatar load gave no texture, so a later big panel shows the unit avatar
    /// instead.
    /// </summary>
    bool _bigPanelUnitAvatar;

    static UIForm.Event EVT_CHECKBOX_ON = UIForm.Event.get("EVT_CHECKBOX_ON");
    static UIForm.Event EVT_CHECKBOX_OFF_WITH_CHECK = UIForm.Event.get("EVT_CHECKBOX_OFF_WITH_CHECK");
    static UIForm.Event EVT_CHECKBOX_OFF = UIForm.Event.get("EVT_CHECKBOX_OFF");

    #endregion

    #region PRIVATE METHODS

    protected override void onInitEvents()
    {
        registerEvent(EVT_CHECKBOX_ON);
        registerEvent(EVT_CHECKBOX_OFF);
        registerEvent(EVT_CHECKBOX_OFF_WITH_CHECK);
    }

    public override void setContent(FriendListData data)
    {
        // The node is reused for different friends, so it drops back to small mode before
        // refilling.
        resetToSmallMode();

        smallPanel.setContent(data.friendInfo);

        if (_bigPanel != null)
        {
            _bigPanel.setContent(data.friendInfo);
        }

        _bigPanelContent = data.friendInfo;
        // Reads the friend through linkToData rather than data, so linkToData must already point
        // at this item.
        updateSentGiftButtonState();

        if (!string.IsNullOrEmpty(data.friendInfo.avatar))
        {
            // The URL is also passed as the callback parameter, so onAvatarLoaded can discard a
            // result for a URL this row no longer shows after being reused.
            GameCore.Instance.GetComponent<Social.SocialNetworkApi>()
                                .LoadAvatar(data.friendInfo.avatar, 0, (param, textureData) => this.onAvatarLoaded(param, textureData), data.friendInfo.avatar);
        }
        else
        {
            // With no avatar URL, the null-texture branch runs at once and shows the unit avatar.
            onAvatarLoaded(null as string, null as Texture2D);
        }

        if (_giftsSentLabel != null)
        {
            // Only the row at index 0 shows the gifts-sent label; every other row hides it.
            if (linkToData.Value.index == 0)
            {
                _giftsSentLabel.gameObject.SetActive(true);
                setGiftsSentCounter();
            }
            else
            {
                _giftsSentLabel.gameObject.SetActive(false);
            }
        }
    }

    protected override void OnBigPanelAdded(FriendListNodePanel addedPanel)
    {
        if (_bigPanelContent != null)
        {
            addedPanel.setContent(_bigPanelContent);
        }

        if (_bigPanelAvatar != null)
        {
            addedPanel.setAvatar(_bigPanelAvatar);
        }
        else if (_bigPanelUnitAvatar)
        {
            addedPanel.setUnitAvatar();
        }

        // Assignment replaces any handler already on the added panel's buttons; OnBigPanelRemoved
        // unsubscribes them again.
        addedPanel.sendGiftButton.onAction = _onSendGiftClicked;
        addedPanel.removeButton.onAction = _onRemoveFriendClicked;
        // Copies the small panel's enabled state so both panels agree.
        addedPanel.sendGiftButton.isEnabled = smallPanel.sendGiftButton.isEnabled;
    }

    protected override void OnBigPanelRemoved(FriendListNodePanel removedPanel)
    {
        if (removedPanel != null)
        {
            removedPanel.sendGiftButton.onAction -= _onSendGiftClicked;
            removedPanel.removeButton.onAction -= _onRemoveFriendClicked;
        }
    }

    public void updateSentGiftButtonState()
    {
        // Example: with maxGifts 10 and GiftCounter 10, restricted is true and the button is
        // disabled even for friends not yet gifted.
        bool restricted = GameCore.Session.SocialManager.friendLists.Restrictions.GiftCounter >= GameParamStorage.socParams.maxGifts;
        bool alreadyGifted = GameCore.Session.SocialManager.friendLists.Restrictions.GiftedFriends.Contains(linkToData.Value.friendInfo.friend_Id);
        setSendGiftButtonEnabled(!restricted && !alreadyGifted);
        setGiftsSentCounter();
    }

    protected override void onAvatarLoaded(object param, Texture2D textureData)
    {
        // The load callback can arrive after the node is destroyed (Unity's == null check) or
        // deactivated; nothing is touched then.
        if (this == null || !gameObject.activeInHierarchy)
        {
            return;
        }

        // Clears the cached outcome so that only this load's result is replayed into a later big
        // panel.
        _bigPanelAvatar = null;
        _bigPanelUnitAvatar = false;

        // A missing texture shows the unit avatar without the URL check below.
        if (!textureData)
        {
            smallPanel.setUnitAvatar();

            if (_bigPanel != null)
            {
                _bigPanel.setUnitAvatar();
            }

            _bigPanelUnitAvatar = true;
            
            return;
        }

        var url = param as string;
        // Drops a stale result when the row now shows a different friend than the one this load
        // was started for.
        if (linkToData == null || linkToData.Value == null || linkToData.Value.friendInfo == null || linkToData.Value.friendInfo.avatar != url)
        {
            return;
        }

        smallPanel.setAvatar(textureData);

        if (_bigPanel != null)
        {
            _bigPanel.setAvatar(textureData);
        }

        _bigPanelAvatar = textureData;
    }

    #endregion

    void _onSendGiftClicked()
    {
        var friend = linkToData.Value.friendInfo;
        GameCore.Session.SocialManager.SendGift(friend.friend_Id);
                             
        GameCore.Session.globalEventSystem.dispatch(new Ether.Events.HonorPointsSent(5, friend), false);
        // The local restrictions change right after the request, so later
        // updateSentGiftButtonState calls see this friend as gifted and the counter one higher.
        GameCore.Session.SocialManager.friendLists.Restrictions.GiftCounter++;
        GameCore.Session.SocialManager.friendLists.Restrictions.GiftedFriends.Add(friend.friend_Id);
        // The node must sit under a FriendList in the hierarchy, as must the remove handler below.
        NGUITools.FindInParents<FriendList>(gameObject).onGiftSent();
    }

    void _onRemoveFriendClicked()
    {
        NGUITools.FindInParents<FriendList>(gameObject).removeFriend(linkToData);
    }

    public void setSendGiftButtonEnabled(bool enabled)
    {
        smallPanel.sendGiftButton.isEnabled = enabled;

        if (_bigPanel != null)
        {
            _bigPanel.sendGiftButton.isEnabled = enabled;
        }
    }

    public void setGiftsSentCounter()
    {
        if (linkToData.Value.index == 0 && _giftsSentLabel != null)
        {
            // The current counter and the maximum, for example 3 and 10, are passed as arguments
            // to the localized label text.
            _giftsSentLabel.applyLocalizeDefault(GameCore.Session.SocialManager.friendLists.Restrictions.GiftCounter, GameParamStorage.socParams.maxGifts);
            _giftsSentLabel.MarkAsChanged();
        }
    }

    protected override void onAwake()
    {
        base.onAwake();

        // The small panel wires only the send-gift button; remove is wired only on the big panel.
        smallPanel.sendGiftButton.onAction += _onSendGiftClicked;

        if (_bigPanel)
        {
            _bigPanel.sendGiftButton.onAction += _onSendGiftClicked;
            _bigPanel.removeButton.onAction += _onRemoveFriendClicked;
        }
    }

    protected override void onDisable()
    {
        base.onDisable();

        // Clears the cache so a reused node does not replay the previous friend into a new big
        // panel.
        _bigPanelContent = null;
        _bigPanelAvatar = null;
        _bigPanelUnitAvatar = false;
    }
}
