using UnityEngine;

/// <summary>
/// Small or big panel of one in-game friend row: the friend's name and avatar, with buttons to
/// send a gift and to remove the friend.
/// </summary>
public class FriendListNodePanel : PlayerListNodePanelBase
{
	[SerializeField] private UIButton2 _sendGiftButton;
	[SerializeField] private UIButton2 _removeButton;

	public UIButton2 sendGiftButton
	{
		get { return _sendGiftButton; }
	}

	public UIButton2 removeButton
	{
		get { return _removeButton; }
	}

	public void setContent(SharedTypes.FriendInfo friendInfo)
	{
		setName(friendInfo.name);
	}
}
