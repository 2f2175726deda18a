using System;
using System.Collections.Generic;
using UnityEngine;
using SharedTypes;

/// <summary>
/// The friends tab of the social window: one row per friend, narrowed to the friends whose name
/// holds the text typed into the search field.
/// </summary>
public class FriendList : ScrollableList<FriendListData, InGameFriendNode>
{
    #region SERIALIZE FIELD

    [SerializeField]
    UIInput _searchInput;

    #endregion

    List<FriendInfo> _friends = new List<FriendInfo>();

    protected override void onAwake()
    {
        base.onAwake();
        if (_searchInput != null)
            EventDelegate.Add(_searchInput.onChange, _fill);
    }

    public void setContent(List<FriendInfo> friends)
    {
        _friends = friends;
        _fill();
    }

    /// <summary>
    /// Empties the search field, so every friend shows again.
    /// </summary>
    public void clearSearch()
    {
        if (_searchInput != null)
            _searchInput.value = string.Empty;
        _fill();
    }

    /// <summary>
    /// A gift was sent: every shown row takes the gift limits afresh, since the daily cap can
    /// disable the other friends' gift buttons too.
    /// </summary>
    public void onGiftSent()
    {
        foreach (InGameFriendNode node in activeNodes)
            node.updateSentGiftButtonState();
    }

    /// <summary>
    /// Removes the friend of a row: from the player's friends on the server (so that the next sync
    /// doesn't bring the friend back) and here, and from the list, whose rows close up over the gap.
    /// </summary>
    public void removeFriend(LinkedListNode<FriendListData> link)
    {
        FriendInfo friend = link.Value.friendInfo;
        SocialServiceProxy.remoteInstance.RemoveFriend(friend.friend_Id, (SharedConsts.ServerResponseCodes status) =>
            {
                if (status != SharedConsts.ServerResponseCodes.OK)
                    Debug.LogWarning("RemoveFriend status :" + status);
            });
        GameCore.Session.SocialManager.RemoveFriend(friend.friend_Id);
        _friends.Remove(friend);
        dataList.remove(link);
        updateList(0, true);
    }

    /// <summary>
    /// Case is ignored, and an empty search keeps every friend.
    /// </summary>
    void _fill()
    {
        string search = _searchInput == null ? string.Empty : _searchInput.value;

        clearData();
        foreach (var friend in _friends)
        {
            if (string.IsNullOrEmpty(search) || (friend.name != null && friend.name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0))
                dataList.addLast(new FriendListData() { friendInfo = friend });
        }
        updateList(0, false);
    }
}
