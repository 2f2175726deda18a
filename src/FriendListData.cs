/// <summary>
/// Row data for the friend list; the node reads friendInfo on every setContent, so it must not be
/// null.
/// </summary>
public class FriendListData : ScrollableItemData
{
    public SharedTypes.FriendInfo friendInfo { get; set; }
}
