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
