/*
 * Shows a three-tab social window covering in-game friends, mailbox letters and Facebook invites,
 * plus a window task that waits while goods are being unpacked. Each show builds friend nodes,
 * with friends ordered by deck rating from highest down, and one mail node per mailbox entry. Tabs
 * change through TransferToState, which turns off the old tab's panel and turns on the new one,
 * and the shared action button acts according to the current state. The invite tab requests the
 * reward bundle at most once per show. Hiding destroys the created nodes, clears that request and
 * releases the image-cache counter taken on show.
 */
using System.Linq;
using System.Collections.Generic;
using Common;
using SharedTypes;
using UnityEngine;
using Logic;
using Extensions;
using EtherGUI;

/// <summary>
/// Window task for this panel that defers while a GoodsUnpackTask is pending, so the window does
/// not open over goods being unpacked.
/// </summary>
public class ShowFBWindowTask : ShowWindowTask
{
	public ShowFBWindowTask(UIWindow window) : base(window)
	{
	}

	public override bool canHandle()
	{
		// Both the base readiness check and the absence of a pending GoodsUnpackTask must hold.
		return base.canHandle() && !GameCore.Session.TaskManager.hasTaskOfType<GoodsUnpackTask>(true);
	}
}

class SocialPanelWindow : UIWindow
{
	[SerializeField]
	private UIScrollView			_scrollView;
	[SerializeField]
	private UIGrid					_entryTable;

	[SerializeField]
	private UIScrollView			_messageScrollView;
	[SerializeField]
	private UITable					_mailboxEntryTable;

	[SerializeField]
	private UIScrollView			_inviteScrollView;
	[SerializeField]
	private UITable					_inviteTable;

	[SerializeField]
	private GameObject				_closeButton;
	[SerializeField]
	private GameObject				_inGameFriends;
	[SerializeField]
	private GameObject				_inviteFriendsTab;
	[SerializeField]
	private GameObject				_letters;
	[SerializeField]
	private GameObject				_inviteFriends;
    [SerializeField]
    private UILabel                 _invitesTextLabel;
	[SerializeField]
	private GameObject				_inGameFriendsTab;
	[SerializeField]
	private GameObject				_lettersTab;
	[SerializeField]
	private InGameFriendNode		_nodePrefab;
	[SerializeField]
	private MessageboxNode			_mbNodePrefab;
	[SerializeField]
	private InviteFriendsNode		_inviteRewardNodePrefab;

	[SerializeField]
	private UILabel _counterLabel;

	[SerializeField]
	private UILabel _inboxCounterLabel;
	[SerializeField]
	private UILabel                 _inboxNotificationLabel;
	[SerializeField]
	private GameObject              _inboxNotification;

	[SerializeField]
	private UILabel _friendsCounterLabel;

	[SerializeField]
	private UIButtonDuel			_button;
	[SerializeField]
	private UISprite				_buttonMarkIcon;
	[SerializeField]
	private UISprite				_buttonInviteIcon;

	[SerializeField]
	private UICheckbox				_checkAllLettersCheckbox;

	[SerializeField]
	private UIInput					_inputField;



	/// <summary>
	/// Active tab; it also decides what the action button does and which button state is applied.
	/// </summary>
	public enum State
	{
		InGameFriends,
		InviteFriends,
		Letters,
	}

	/// <summary>
	/// Starts as InGameFriends and survives hiding, so the next show reopens the last tab.
	/// </summary>
	private State									_state;
	private List<InGameFriendNode>					_nodes;
	private List<MessageboxNode>					_messageNodes;
	private List<InviteFriendsNode>					_inviteRewardNodes;
	/// <summary>
	/// Gifts counted against GameParamStorage.socParams.maxGifts; seeded from the restriction
	/// GiftCounter on show and moved by user friend-checkbox changes.
	/// </summary>
	private int										_checkCounter;
    /// <summary>
    /// Non-null once a reward-bundle request has been queued during this show; it blocks a second
    /// request and is cleared on hide.
    /// </summary>
    private FBRewardsBundleRequestLogicTask         _fbRewardsRequestTask;


    #region UIWindow

	protected override void onAwake()
	{
		getEventListener(_closeButton).onClick += (go) =>
		{
			hide(WindowMode.Animated);
		};

		getEventListener(_lettersTab).onClick += onTabClick;
		getEventListener(_inGameFriendsTab).onClick += onTabClick;
		getEventListener(_inviteFriendsTab).onClick += onTabClick;

		_checkAllLettersCheckbox.onStateChange += checkAllLettersCheckStateChange;

		_button.onAction += onButtonClick;

		_scrollView.relativePositionOnReset = new Vector2(0, 0);

		// Selecting the search field empties it, and every edit re-lays out the friend grid
		// through onSearchChange.
		EventDelegate.Add(_inputField.onSelect, () =>
		{
			_inputField.value = string.Empty;
		});
		EventDelegate.Add(_inputField.onChange, onSearchChange);
	}

	/// <summary>
	/// Runs the Facebook app request directly when the network status is OK. When disconnected, a
	/// dialog offers a sign-in through SocialConnectWindow, which receives onInvite to run
	/// afterwards. Any other status points the user to SocialNetworksWindow. With an invalid
	/// session nothing happens.
	/// </summary>
	private void onFriendsInvite()
	{
		System.Action onInvite = () =>
		{
			((Social.FacebookSocialPlugin)GameCore.Session.SocialManager.GetSocilaPluginByPrefix("fb")).AppReqest(null);
		};

		if(GameCore.Session.IsValid)
		{
			Social.NetworkStatus status = GameCore.Session.SocialManager.GetNetworkStatus("fb");
			if(status == Social.NetworkStatus.OK)
			{
				onInvite();
			}
			else if(status == Social.NetworkStatus.Disconnected)
			{
                LogicTasksWrap.queueDialogMessageTask(Veltelix.Common.TextStorage.GetText("need_to_log_into_facebook"), Veltelix.Common.TextStorage.GetText("Sign_key"), Veltelix.Common.TextStorage.GetText("Cancel_key"),
					()=>
					{
						EoUIRoot.get<SocialConnectWindow>().show("fb", onInvite);
						EoUIRoot.get<UIDialogBox>().hide(WindowMode.Animated);
					},
					()=>
					{
						EoUIRoot.get<UIDialogBox>().hide(WindowMode.Animated);
					});
			}
			else
			{
                LogicTasksWrap.queueInfoMessageTask(Veltelix.Common.TextStorage.GetText("facebook_disabled_problem"), Veltelix.Common.TextStorage.GetText("explore_buttton"), string.Empty, () =>
				{
					EoUIRoot.get<SocialNetworksWindow>().show(WindowMode.Animated);
				});
			}
		}
	}

	/// <summary>
	/// After the search text changes, the grid is repositioned and the scroll view returned to its
	/// reset position.
	/// </summary>
	private void onSearchChange()
	{
		foreach(InGameFriendNode node in _nodes)
		{
		}

		_entryTable.Reposition();
		_scrollView.ResetPosition();
	}

	protected override void onWindowShow()
	{
		// Incremented on every show and decremented in onWindowHidden; the two calls must stay
		// paired.
		ImagesCache.Instance.textureUserCounter++;
		_nodes = new List<InGameFriendNode>();
		if(GameCore.Session.IsValid)
		{
			// Restrictions are refreshed before GiftCounter is read, so the counter starts from
			// the current value.
			GameCore.Session.SocialManager.CheckGiftRestrictions();
			_checkCounter = GameCore.Session.SocialManager.friendLists.Restrictions.GiftCounter;
			List<FriendInfo> fListAll = GameCore.Session.SocialManager.friendLists.friendList;
			_nodes = new List<InGameFriendNode>();

			// Sorts the session's friend list in place, highest first, because i2 is compared
			// against i1: a friend whose deck effect is 120 comes before one at 80.
			fListAll.Sort( ( i1,  i2)=> SharedTypes.RatingProcessor.calcEffect(i2.deck).CompareTo(SharedTypes.RatingProcessor.calcEffect(i1.deck)));

			foreach(FriendInfo element in fListAll)
			{
				// Each node is parented under the grid with unit scale and zero position so the
				// grid's Reposition controls its layout.
				InGameFriendNode node = Instantiate(_nodePrefab) as InGameFriendNode;
				node.transform.parent = _entryTable.transform;
				node.transform.localScale = Vector3.one;
				node.transform.localPosition = Vector3.zero;
				_nodes.Add(node);
			}

			_scrollView.RecalculateBounds();
			_entryTable.Reposition();
			_scrollView.ResetPosition();
		}

		// Mail nodes are built even when the session is invalid, one per mailbox entry, in entry
		// order.
		_messageNodes = new List<MessageboxNode>();

		foreach(MailboxEntry element in UserData.Stats.MailBox.Entries)
		{
			MessageboxNode node = Instantiate(_mbNodePrefab) as MessageboxNode;
			node.transform.parent = _mailboxEntryTable.transform;
			node.transform.localScale = Vector3.one;
			node.transform.localPosition = Vector3.zero;
			_messageNodes.Add(node);
		}

		_messageScrollView.RecalculateBounds();
		_mailboxEntryTable.Reposition();
		_messageScrollView.ResetPosition();

		_inviteScrollView.RecalculateBounds();
		_inviteTable.Reposition();
		_inviteScrollView.ResetPosition();

		// Turns off the other two tabs before turning on the current one. The button is set to
		// ST_0 for friends and to ST_1 for letters and invites.
		switch(_state)
		{
		case State.InGameFriends:

			DisableMailboxTab();
			DisableInviteFriendsTab();
			traverseTree();
			EnableInGameFriendsTab();
			_button.setStateAndSample(UIButtonDuel.State.ST_0);
			break;
		case State.Letters:

			DisableInviteFriendsTab();
			DisableInGameFriendsTab();
			traverseTree();
			EnabelMailboxTab();
			_button.setStateAndSample(UIButtonDuel.State.ST_1);
			break;
		case State.InviteFriends:

			DisableInGameFriendsTab();
			DisableMailboxTab();
			traverseTree();
			EnableInviteFriendsTab();
			_button.setStateAndSample(UIButtonDuel.State.ST_1);
			break;
		}

		_updateButtonEnabled();
	}

	private void DisableInGameFriendsTab()
	{
		UIForm.ui_setActiveRec(_inGameFriends, false);
	}

	private void EnableInGameFriendsTab()
	{
		UIForm.ui_setActiveRec(_inGameFriends, true);
		FriendsCounterUpdate();
		_friendsCounterLabel.text = GameCore.Session.SocialManager.friendLists.friendList.Count().ToString();

		// The inbox badge appears only when the inbox count is non-zero, and it shows that count.
		if(UserData.Stats.MailBox.InboxCount != 0)
		{
			_inboxNotificationLabel.text = UserData.Stats.MailBox.InboxCount.ToString();
			UIForm.ui_setActiveRec(_inboxNotification, true);
		}
		else
		{
			UIForm.ui_setActiveRec(_inboxNotification, false);
		}

		foreach(InGameFriendNode node in _nodes)
		{
		}

		_scrollView.ResetPosition();
	}

	private void DisableMailboxTab()
	{
		UIForm.ui_setActiveRec(_letters, false);
	}

	private void EnabelMailboxTab()
	{
		UIForm.ui_setActiveRec(_letters, true);
		_inboxCounterLabel.text = UserData.Stats.MailBox.InboxCount.ToString();
		
		// Opening the letters tab resets the mailbox's new-message counter and always hides the
		// badge.
		if(UserData.Stats.MailBox.NewCount != 0)
		{
			UserData.Stats.MailBox.DropNewCounter();
		}

		UIForm.ui_setActiveRec(_inboxNotification, false);

		_messageScrollView.ResetPosition();
	}

	/// <summary>
	/// Appends nodes only for entries whose index is at or past the current node count, keeping
	/// existing nodes. For example, with 3 nodes and 5 entries, the entries at indexes 3 and 4 get
	/// new nodes. Any addition asks the table to reposition on its next update.
	/// </summary>
	private void UpdateMailboxList()
	{
		bool result = false;
		foreach(MailboxEntry e in UserData.Stats.MailBox.Entries)
		{
			int index = UserData.Stats.MailBox.Entries.IndexOf(e);
			if(index >= _messageNodes.Count)
			{
				MessageboxNode node = Instantiate(_mbNodePrefab) as MessageboxNode;
				node.transform.parent = _mailboxEntryTable.transform;
				node.transform.localScale = Vector3.one;
				_messageNodes.Add(node);
				result = true;
			}
		}

		if(result)
		{
			_mailboxEntryTable.repositionNow = true;
		}
	}

	private void DisableInviteFriendsTab()
	{
		UIForm.ui_setActiveRec(_inviteFriends, false);
	}

	private void EnableInviteFriendsTab()
	{
		UIForm.ui_setActiveRec(_inviteFriends, true);

        // Placeholder text stays until the reward callback writes the successful-invite count.
        if(_fbRewardsRequestTask == null)
        {
            _invitesTextLabel.applyLocalizeDefault("...");
        }

        _inviteScrollView.ResetPosition();

		if(UserData.Stats.MailBox.InboxCount != 0)
		{
			_inboxNotificationLabel.text = UserData.Stats.MailBox.InboxCount.ToString();
			UIForm.ui_setActiveRec(_inboxNotification, true);
		}
		else
		{
			UIForm.ui_setActiveRec(_inboxNotification, false);
		}

		// When the service is offline or the session is invalid, a message is queued, the window
		// returns to the friends tab and hides itself, and no request is made.
		if(!RemoteWebService.IsOnline || !GameCore.Session.IsValid)
		{
			LogicTasksWrap.queueInfoMessageTask(Veltelix.Common.TextStorage.GetText("social_unavailable_offline"), "OK", string.Empty, null);
			TransferToState(State.InGameFriends);
			hide(WindowMode.Animated);
			return;
		}

		System.Action<FBRewardsBundleRequestLogicTask> callback = fbRewardsRequestTaskCallback;
		// Queued at most once per show, since only onWindowHidden clears the field.
		if(_fbRewardsRequestTask == null)
		{
			_fbRewardsRequestTask = new FBRewardsBundleRequestLogicTask(callback);
			GameCore.Session.TaskManager.addTask(_fbRewardsRequestTask);
		}
	}

	/// <summary>
	/// Returns at once when the target state is already current. Otherwise it turns off the old
	/// tab, stores the new state, turns on the new tab, swaps the button icon (mark for letters,
	/// invite for invites) and assigns the button state without the sampling that onWindowShow
	/// uses.
	/// </summary>
	private void TransferToState(State state)
	{
		if(_state == state)
			return;

		switch(_state)
		{
		case State.InGameFriends:
			DisableInGameFriendsTab();
			break;
		case State.Letters:
			DisableMailboxTab();
			break;
		case State.InviteFriends:
			DisableInviteFriendsTab();
			break;
		}

		_state = state;

		switch(_state)
		{
		case State.InGameFriends:
			EnableInGameFriendsTab();
			_button.state = UIButtonDuel.State.ST_0;
			break;
		case State.Letters:
			// Missing mail nodes are appended only while the inbox is not empty.
			if(UserData.Stats.MailBox.InboxCount != 0)
			{
				UpdateMailboxList();
			}
			EnabelMailboxTab();
			_buttonInviteIcon.gameObject.SetActive(false);
			_buttonMarkIcon.gameObject.SetActive(true);
			_button.state = UIButtonDuel.State.ST_1;
			break;
		case State.InviteFriends:
			EnableInviteFriendsTab();
			_buttonInviteIcon.gameObject.SetActive(true);
			_buttonMarkIcon.gameObject.SetActive(false);
			_button.state = UIButtonDuel.State.ST_1;
			break;
		}

		_updateButtonEnabled();
	}

	private void onTabClick(GameObject go)
	{
		if(go == _lettersTab)
		{
			TransferToState(State.Letters);
		}
		else if(go == _inGameFriendsTab)
		{
			TransferToState(State.InGameFriends);
		}
		else if(go == _inviteFriendsTab)
		{
			TransferToState(State.InviteFriends);
		}
	}

	/// <summary>
	/// Only the invite state touches isEnabled, setting it to true; the other states leave the
	/// button as it is.
	/// </summary>
	private void _updateButtonEnabled()
	{
		switch(_state)
		{
		case State.InGameFriends:
			break;
		case State.InviteFriends:
			_button.isEnabled = true;
			break;
		case State.Letters:
			break;
		}
	}

	/// <summary>
	/// The invites state starts onFriendsInvite. The letters state resets the select-all box and
	/// fires an update, and the friends state reports when gifts can't be sent.
	/// </summary>
	private void onButtonClick()
	{
		switch(_state)
		{
		case State.InGameFriends:

			foreach(InGameFriendNode node in _nodes)
			{
				if(!GameCore.Session.IsValid)
				{
                    LogicTasksWrap.queueInfoMessageTask(Veltelix.Common.TextStorage.GetText("gift_cant_send"), "OK", string.Empty, null);
				}
			}
			break;
		case State.Letters:

			bool removeItems = false;
			Dictionary<MailboxEntry, GoodsPackage> goodsToUnpack = new Dictionary<MailboxEntry, GoodsPackage>();
			for(int i = _messageNodes.Count - 1; i >= 0; i--)
			{
			}


			if(removeItems)
			{
				_mailboxEntryTable.repositionNow = true;
				_inboxCounterLabel.text = UserData.Stats.MailBox.InboxCount.ToString();

				if(goodsToUnpack.Count != 0)
				{
					GameCore.Session.TaskManager.addTask(new GoodsUnpackTask(goodsToUnpack));
				}
			}
			
			// Unchecks select-all, then fires updateGUIEvent so onEvent refreshes the current tab.
			_checkAllLettersCheckbox.setChecked(false, true);

			fireEvent(Event.updateGUIEvent);

			break;
		case State.InviteFriends:

			onFriendsInvite();

			break;
		}
	}

	private void checkAllLettersCheckStateChange(bool state, UICheckbox.Source src)
	{
		// Only user-made changes are acted on, so programmatic resets such as the one in
		// onButtonClick do not fire an extra update.
		if(src == UICheckbox.Source.User)
		{
			foreach(MessageboxNode node in _messageNodes)
			{
			}
			
			fireEvent(Event.updateGUIEvent);
		}
	}

	/// <summary>
	/// Only user changes move the counter. In the uncheck path the at-limit test runs before the
	/// decrement: with maxGifts 5 and a counter of 5 the branch runs, and the counter then drops to
	/// 4. The button update runs for any source.
	/// </summary>
	private void inGameFriendNodeCheckStateChanged(bool state, UICheckbox.Source src)
	{
		if(src == UICheckbox.Source.User)
		{
			if(state)
			{
				_checkCounter += 1;

				int maxCount = GameParamStorage.socParams.maxGifts;

				if(_checkCounter >= maxCount)
				{
					foreach(InGameFriendNode node in _nodes)
					{
					}
				}
			}
			else
			{
				int maxCount = GameParamStorage.socParams.maxGifts;

				if(_checkCounter == maxCount)
				{
					foreach(InGameFriendNode node in _nodes)
					{
					}
				}

				_checkCounter -= 1;
			}

			FriendsCounterUpdate();
		}

		_updateButtonEnabled();
	}

	private void FriendsCounterUpdate()
	{
		// Renders as "checked/max", e.g. 3 of 5 shows "3/5".
		_counterLabel.text = _checkCounter + "/" + GameParamStorage.socParams.maxGifts;
	}

	/// <summary>
	/// Destroys every friend-grid child and every mailbox-table child, but only those invite-table
	/// children that carry InviteFriendsNode. It then clears the request so the next show issues a
	/// new one, and releases the cache counter.
	/// </summary>
	protected override void onWindowHidden()
	{
		foreach(Transform elem in _entryTable.transform)
		{
			Destroy(elem.gameObject);
		}

		foreach(Transform elem in _mailboxEntryTable.transform)
		{
			if(elem != null)
			{
				Destroy(elem.gameObject);
			}
		}

		foreach(Transform elem in _inviteTable.transform)
		{
			if(elem != null && elem.GetComponent<InviteFriendsNode>() != null)
			{
				Destroy(elem.gameObject);
			}
		}

        _fbRewardsRequestTask = null;

		ImagesCache.Instance.textureUserCounter--;
	}

	/// <summary>
	/// Handles only updateGUIEvent: it refreshes the current tab, then the button. In the letters
	/// state, a non-zero new count is dropped, the badge hidden and any missing mail nodes
	/// appended.
	/// </summary>
	protected override void onEvent(UIForm.Event evt, params object[] args)
	{
		if(evt == UIForm.Event.updateGUIEvent)
		{
			UnityEngine.Debug.Log("Got an update event!");
			switch(_state)
			{
			case State.InGameFriends:

				FriendsCounterUpdate();

				if(UserData.Stats.MailBox.InboxCount != 0)
				{
					_inboxNotificationLabel.text = UserData.Stats.MailBox.InboxCount.ToString();
					UIForm.ui_setActiveRec(_inboxNotification, true);
				}
				else
				{
					UIForm.ui_setActiveRec(_inboxNotification, false);
				}

				break;

			case State.Letters:

				if(UserData.Stats.MailBox.NewCount != 0)
				{
					UserData.Stats.MailBox.DropNewCounter();
					UIForm.ui_setActiveRec(_inboxNotification, false);
					UpdateMailboxList();
				}

				break;

			case State.InviteFriends:

				if(UserData.Stats.MailBox.InboxCount != 0)
				{
					_inboxNotificationLabel.text = UserData.Stats.MailBox.InboxCount.ToString();
					UIForm.ui_setActiveRec(_inboxNotification, true);
				}
				else
				{
					UIForm.ui_setActiveRec(_inboxNotification, false);
				}

				break;
			}
			_updateButtonEnabled();
		}
	}

    protected override void onWindowUpdate()
    {
    }

    /// <summary>
    /// Writes the invite count into the label, builds one node per invite reward into a fresh list
    /// under the invite table, then lays the table out again.
    /// </summary>
    private void fbRewardsRequestTaskCallback(FBRewardsBundleRequestLogicTask response)
    {
        _invitesTextLabel.applyLocalizeDefault(response.successfulInvitesCount);

        _inviteRewardNodes = new List<InviteFriendsNode>();

        foreach(FBInvitesReward reward in response.rewardBundle.invitesRewards)
        {
            InviteFriendsNode node = Instantiate(_inviteRewardNodePrefab) as InviteFriendsNode;
            node.transform.parent = _inviteTable.transform;
            node.transform.localScale = Vector3.one;
            node.transform.localPosition = Vector3.zero;
            _inviteRewardNodes.Add(node);
        }

        traverseTree();

        _inviteScrollView.RecalculateBounds();
        _inviteTable.Reposition();
        _inviteScrollView.ResetPosition();
    }
	#endregion
}
