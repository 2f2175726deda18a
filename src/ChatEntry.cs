/*
 * Shows one chat message with its sender's name and text, and colours the name by how the sender
 * relates to the local client. setContent stores the sender's id and picks a mode. The name
 * label's click handler, wired in onAwake, later reads that id and mode.
 */
using UnityEngine;

public class ChatEntry : UIForm {
    public enum Mode { Normal, FriendRequest, Friend, Player }

    [SerializeField]
    UILabel _nameLabel;
    [SerializeField]
    UILabel _textLabel;

    [SerializeField]
    Color _normalColor;
    [SerializeField]
    Color _playerColor;
    [SerializeField]
    Color _friendColor;

    public string clientName { get; private set; }
    public string text { get; private set; }
    public uint clientId { get; private set; }

    Mode _mode;

    public void setContent(uint clientId, string clientName, string text) {
        _nameLabel.text = clientName;
        _textLabel.text = text;
        this.clientName = clientName;
        this.text = text;
        this.clientId = clientId;

        // The checks run in order, so the local client outranks a friend and a friend outranks a
        // pending request. For example, an id found in both lists becomes Friend.
        if(clientId == GameCore.clientId)
            _mode = Mode.Player;
        else if(GameCore.Session.SocialManager.friendLists.friendList.Find(i => i.friend_Id == clientId) != null)
            _mode = Mode.Friend;
        else if(GameCore.Session.SocialManager.friendLists.PendingRequests.Find(i => i.id == clientId) != null)
            _mode = Mode.FriendRequest;
        else
            _mode = Mode.Normal;

        // FriendRequest has no case here, so the name keeps whatever colour the label already had.
        switch(_mode) {
        case Mode.Normal:
            _nameLabel.color = _normalColor;
            break;
        case Mode.Player:
            _nameLabel.color = _playerColor;
            break;
        case Mode.Friend:
            _nameLabel.color = _friendColor;
            break;
        }
    }

    protected override void onAwake() {
        getEventListener(_nameLabel).onClick += (go) => {
            // Clicking a friend's name does nothing. Every other mode, including the player's own
            // name, opens ChatPopupMenu with the stored id and mode.
            if(_mode != Mode.Friend)
                EoUIRoot.get<ChatPopupMenu>().show(clientId, _mode);
        };
    }
}
