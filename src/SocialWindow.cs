/*
 * Social screen with three switchable panes, for friends, mail messages and invite rewards, chosen
 * by checkbox tabs; only the current pane's list is active. Each show refills the friend and
 * message lists, sorts friends, fires the arena OPEN event and opens on the Friends pane. Hiding
 * fires CLOSE, and once the window is hidden it clears all lists and resets the mode to NotInit.
 * The image-cache user counter is raised on show and lowered when hidden, so those two calls must
 * stay paired.
 */
using UnityEngine;
using Veltelix.Common;

public class SocialWindow : UIWindow
{
	[SerializeField]
	private FriendList   _friendList = null;
	[SerializeField]
	private MessageList  _messageList = null;
	[SerializeField]
	private InviteRewardList _inviteRewardList = null;
	
	[SerializeField]
	private UIButton2  _closeButton = null;
	[SerializeField]
	private UICheckbox  _friendsButton = null;
	[SerializeField]
	private UICheckbox  _messagesButton = null;
	[SerializeField]
	private UICheckbox  _inviteRewardsButton = null;
	[SerializeField]
	private UILabel     _titleLabel;
	[SerializeField]
	private GameObject _hasMessagesMark;
	
	public enum Mode
	{
		NotInit,
		Friends,
		Messages,
		InviteRewards	
	}

	/// <summary>
	/// NotInit means no pane has been set up yet, and _setMode takes it as the cue to hide all
	/// three lists.
	/// </summary>
	protected Mode mode{get; private set;}
	
	private void _setMode(Mode mode)
	{
		// Selecting the pane that is already current is ignored, so initRewards does not run again
		// for an unchanged InviteRewards tab.
		if(this.mode == mode)
			return;
		
		switch(this.mode)
		{
			case Mode.Friends:
				_friendList.gameObject.SetActive(false);
				break;
			case Mode.Messages:
				_messageList.gameObject.SetActive(false);
				break;
			case Mode.InviteRewards:
				_inviteRewardList.gameObject.SetActive(false);
				break;
			default:
				//default init
				_messageList.gameObject.SetActive(false);
				_friendList.gameObject.SetActive(false);
				_inviteRewardList.gameObject.SetActive(false);
				break;
		}
		
		this.mode = mode;

		switch(mode)
		{
			case Mode.Friends:
				_titleLabel.text = TextStorage.GetText("Social_FriendsTitle");
				_friendList.gameObject.SetActive(true);
			break;
			
			case Mode.Messages:
				_titleLabel.text = TextStorage.GetText("Social_MessagesTitle");
				_messageList.gameObject.SetActive(true);
			break;
			case Mode.InviteRewards:
				_titleLabel.text = TextStorage.GetText("Social_RewardsTitle");
				_inviteRewardList.gameObject.SetActive(true);
				_inviteRewardList.initRewards();
			break;
		}
	}
	
	public void updateMessageMark()
	{
		_hasMessagesMark.SetActive(UserData.Stats.MailBox.Entries.Count > 0);
	}

	protected override void onWindowShow()
	{
		++ImagesCache.Instance.textureUserCounter;
		
		EoUIRoot.fireEvent(PvPArenaWindow.OPEN);

		//sort friends by deck rating
		GameCore.Session.SocialManager.friendLists.friendList.Sort(
			(SharedTypes.FriendInfo f1, SharedTypes.FriendInfo f2)=>
			SharedTypes.RatingProcessor.calcEffect(f2.deck).CompareTo(SharedTypes.RatingProcessor.calcEffect(f1.deck)));				
		
		// The list has just been sorted in place by comparing f2 to f1, so friends with the
		// highest calcEffect deck rating come first.
		_friendList.setContent(GameCore.Session.SocialManager.friendLists.friendList);
		_messageList.setContent(UserData.Stats.MailBox.Entries);
		updateMessageMark();

		// The tab handlers only act on Source.User, so _setMode is called directly here to open
		// the Friends pane.
		_friendsButton.setChecked(true, false);
		_setMode(Mode.Friends);
	}
	
	protected override void onWindowHide()
	{
		EoUIRoot.fireEvent(PvPArenaWindow.CLOSE);
	}
	
	protected override void onWindowHidden()
	{
		 _friendList.clearData();
		 _messageList.clearData();
		 _inviteRewardList.clearData();
		 _friendList.clearSearch();
		_inviteRewardList.fbRewardsRequestTask = null;
		// Resetting to NotInit makes the next show's _setMode take the default branch, which hides
		// every list before Friends is activated.
		mode = Mode.NotInit;
		//set inactive to refresh
		_inviteRewardList.gameObject.SetActive(false);
		
		--ImagesCache.Instance.textureUserCounter;
	}

	protected override void onAwake()
	{

		_closeButton.onAction += () => { hide(WindowMode.Animated); };
		_friendsButton.onStateChange += (bool state, UICheckbox.Source source) => {
			if(source == UICheckbox.Source.User)
				_setMode(Mode.Friends);
		};
		_messagesButton.onStateChange += (bool state, UICheckbox.Source source) => {
			if(source == UICheckbox.Source.User)
				_setMode(Mode.Messages);
		};
		_inviteRewardsButton.onStateChange += (bool state, UICheckbox.Source source) => {
			if(source == UICheckbox.Source.User)
				_setMode(Mode.InviteRewards);
		};
		
		bindInputEvent(InputEvent.ButtonBack, _closeButton);
	}
}
