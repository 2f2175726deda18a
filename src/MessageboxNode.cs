/*
 * Shows one mailbox entry. Invites and gifts get text naming the sender and an avatar loaded
 * asynchronously; goods get their localized description and the goods widget. The cancel button is
 * shown only for invites. Accept and cancel clicks go to the parent MessageList together with this
 * row's linked-list node.
 */
using UnityEngine;
using Veltelix.Common;

public class MessageboxNode : ScrollableListNode<MessageListData>
{
    #region SERIALIZE FIELD

    [SerializeField]
    UITexture _avatarTexture;

    [SerializeField]
    UILabel _textLabel;

    [SerializeField]
    UIButton2 _acceptButton;

    [SerializeField]
    UIButton2 _cancelButton;

    [SerializeField]
    GameObject _avatarWidget;

    [SerializeField]
    GameObject _goodsWidget;

    [SerializeField]
    GameObject _giftWidget;

    [SerializeField]
    int _height;

    #endregion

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

    public override void setContent(MessageListData data)
    {
        var messageEntry = linkToData.Value.mailboxEntry;

        // All widgets are reset first because a reused node may switch between entry types.
        _giftWidget.SetActive(false);
        _goodsWidget.SetActive(false);
        _avatarWidget.SetActive(false);

        _cancelButton.gameObject.SetActive(messageEntry.MessageType == MailboxEntry.Type.Invite);

        switch (messageEntry.MessageType)
        {
            case MailboxEntry.Type.Invite:
                _textLabel.text = TextStorage.ParseAndFormat("invite_receive_info", messageEntry.Sender.name);
                _loadAvatar();

                break;
            case MailboxEntry.Type.Gift:
                _textLabel.text = TextStorage.ParseAndFormat("gift_receive_info", messageEntry.Sender.name);
                _loadAvatar();

                break;
            case MailboxEntry.Type.Goods:

                var package = Spark.Deserialize<SharedTypes.GoodsPackage>(messageEntry.serializedData);

                var langKey = TextStorage.Language.GetLanguageKey();

                // Picks the description for the current language and replaces "[?]" with the item
                // count. Example: "You got [?] items" with 3 items becomes "You got 3 items"; a
                // missing language gives "[DESCRIPTION]".
                _textLabel.text = !package.mailboxDesc.ContainsKey(langKey) ? "[DESCRIPTION]" :
                                  package.mailboxDesc[langKey].Replace("[?]", package.content.Count.ToString());

                _goodsWidget.SetActive(true);

                break;

        }
    }

    void _loadAvatar()
    {
        var avatarUrl = linkToData.Value.mailboxEntry.Sender.avatar;

        // With an empty URL nothing loads and the avatar widget stays hidden.
        if (!string.IsNullOrEmpty(avatarUrl))
        {
            GameCore.Instance.GetComponent<Social.SocialNetworkApi>()
                                .LoadAvatar(avatarUrl, 0, (obj, textureData) => this._onAvatarLoaded(obj, textureData), avatarUrl);
        }
    }

    void _onAvatarLoaded(object param, Texture2D textureData)
    {
        // The load can finish after the row is deactivated; then it is ignored.
        if (!gameObject.activeInHierarchy || _avatarTexture == null)
        {
            return;
        }

        if (!textureData)
        {
            return;
        }

        // After reuse the row may show a goods entry, which has no avatar.
        if (linkToData.Value.mailboxEntry.MessageType != MailboxEntry.Type.Invite && linkToData.Value.mailboxEntry.MessageType != MailboxEntry.Type.Gift)
        {
            return;
        }

        var url = param as string;
        // Ignores a texture for a sender this row no longer shows.
        if (linkToData.Value.mailboxEntry.Sender.avatar != url)
        {
            return;
        }

        // The avatar widget appears only after a matching load succeeds.
        _avatarWidget.SetActive(true);
        _avatarTexture.mainTexture = textureData;
    }

    void _onAcceptButtonClicked()
    {
        // Passes the linked-list node so MessageList removes exactly this row.
        NGUITools.FindInParents<MessageList>(gameObject).acceptMessage(linkToData);
    }

    void _onCancelButtonClicked()
    {
        NGUITools.FindInParents<MessageList>(gameObject).cancelFriendInvite(linkToData);
    }

    protected override void onAwake()
    {
        _acceptButton.onAction += _onAcceptButtonClicked;
        _cancelButton.onAction += _onCancelButtonClicked;
    }
}
