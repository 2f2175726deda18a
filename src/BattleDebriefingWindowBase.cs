/*
 * Base for the post-battle debriefing windows: the caller stores the arena, battle result and
 * callbacks through one of the two setData methods, and then shows the window. On show, the
 * subclass's setText runs first, then setRewards, then the avatar load and the panel toggle for
 * the mode. Continue and quit clicks both go through the same ordered checks: the battle review
 * hand-off, then the chest explosion, then chest creation. Only if none of these takes over does
 * the click's own next action run.
 */
using System;
using Veltelix.Battle;
using UnityEngine;
using Common;
using Logic;
using LogicEvents = Ether.Events;

public abstract class BattleDebriefingWindowBase : UIWindow
{
	#region Log

	private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(BattleDebriefingWindowBase));

	#endregion

	#region Events

	/// <summary>
	/// Registered in onInitEvents and played by _createChest when the chest appears.
	/// </summary>
	private static readonly UIForm.Event EVT_CHEST = new UIForm.Event("chest_spawn");

	#endregion


	#region UI references

	[SerializeField] private BattleRewardPanel _rewardPanel;
	[SerializeField] private GameObject _goldReward;
	[SerializeField] private UILabel _goldRewardLabel;
	[SerializeField] private GameObject _keyReward;
	[SerializeField] private GameObject _livesBroken;
	[SerializeField] protected UILabel _titleLabel;
	[SerializeField] protected UILabelSymbolDrawer _textLabel;
	/// <summary>
	/// The text label is moved to one of these two positions, depending on whether setRewards found
	/// anything to show.
	/// </summary>
	[SerializeField] protected Vector3 _textLabelWithRewardsPos;
	[SerializeField] protected Vector3 _textLabelWithoutRewardsPos;

	[SerializeField] private UIWidget _defaultAvatar;
	[SerializeField] private UITexture _playerAvatar;
	/// <summary>
	/// Sets the avatar widget's side length, which is twice the truncated radius, and also feeds
	/// the material's shader parameters.
	/// </summary>
	[SerializeField] private float _avatarRadius;

	[SerializeField] protected GameObject oneButtonPanel;
	[SerializeField] protected GameObject dialogPanel;
	[SerializeField] protected UIButton2 okButton;
	[SerializeField] protected UIButton2 continueButton;
	[SerializeField] protected UIButton2 quitButton;

	#endregion

	protected override void onInitEvents()
	{
		registerEvent(EVT_CHEST);
	}

	public BattleDebriefingWindowBase.Mode mode
	{
		get;
		private set;
	}

	/// <summary>
	/// Returns the ok button's action in OneButton mode and the quit button's action in Dialog
	/// mode; the trailing null is reached only for values outside the two enum members.
	/// </summary>
	public Action getContinueButtonAction()
	{
		switch (this.mode)
		{
			case Mode.OneButton:
				return this.okButton.onAction;
			case Mode.Dialog:
				return this.quitButton.onAction;
		}
		return null;
	}

	public ArenaMain arenaMain
	{
		get;
		private set;
	}

	public BattleResult battleResult
	{
		get;
		private set;
	}

	public Action okButtonHandler
	{
		get;
		private set;
	}

	public Action onContinueCallback
	{
		get;
		private set;
	}

	public Action onQuitCallback
	{
		get;
		private set;
	}

	/// <summary>
	/// Must run before the window is shown, because onWindowShow and every click handler read
	/// battleResult and arenaMain.
	/// </summary>
	public void setDataOneButtonMode(ArenaMain arena, BattleResult battleResult, Action callback)
	{
		arenaMain = arena;
		this.battleResult = battleResult;
		mode = Mode.OneButton;
		okButtonHandler = callback;
	}

	/// <summary>
	/// Dialog-mode counterpart, which stores separate continue and quit callbacks and leaves
	/// okButtonHandler untouched.
	/// </summary>
	public void setDataDialogMode(ArenaMain arena, BattleResult battleResult, Action onContinueCallback, Action onQuitCallback)
	{
		arenaMain = arena;
		this.battleResult = battleResult;
		mode = Mode.Dialog;
		this.onContinueCallback = onContinueCallback;
		this.onQuitCallback = onQuitCallback;
	}

	/// <summary>
	/// Called first in onWindowShow, so subclasses can rely on battleResult being set but not on
	/// the reward layout.
	/// </summary>
	protected abstract void setText();

	/// <summary>
	/// Total gold is the battle reward's gold plus the alive-units bonus, plus every GOLD entry of
	/// the dungeon reward on a dungeon victory. For example, 50 + 10 with dungeon gold entries of
	/// 20 and 5 gives a label of 85. At zero or less the gold icon stays hidden.
	/// </summary>
	protected void setRewards()
	{
		int goldCount = 0;
		_rewardPanel.clearData();

		bool isGoldRewardVisible = false;
		bool isKeyRewardVisible = false;
		bool livesBroken = false;

		// rewards and gold for battle end
		var battleReward = battleResult.Reward;
		goldCount = battleReward.Gold + battleResult.AliveUnitsGoldBonus;
		if (battleResult.BattleEnd == BattleEndType.Victory && battleResult.BattleType == BattleType.Dungeon)
		{
			foreach (var reward in Battle.dungeonReward)
			{
				if (reward.Resource != SharedTypes.UserResource.GOLD)
					continue;

				goldCount += reward.Value;
			}
		}

		if (goldCount > 0)
		{
			isGoldRewardVisible = true;
			_goldRewardLabel.text = goldCount.ToString();
		}

		// Any non-victory, whether a defeat or a draw, shows broken lives, except in RatingPvP.
		livesBroken = battleResult.BattleEnd != BattleEndType.Victory && battleResult.BattleType != BattleType.RatingPvP;

		// The key icon checks the global Battle.Type rather than the result's type, and needs a
		// current chest.
		if (Battle.CurrentChest != null && battleResult.BattleEnd == BattleEndType.Victory && Battle.Type == BattleType.PvP)
		{
			isKeyRewardVisible = true;
		}

		_rewardPanel.addBattleReward(battleResult.Reward);

		if (battleResult.BattleType == BattleType.Dungeon && battleResult.BattleEnd == BattleEndType.Victory)
			_rewardPanel.addDungeonReward(Battle.dungeonReward);

		// setContent runs after both add calls, so isContentEmpty reflects the battle and dungeon
		// rewards together.
		_rewardPanel.setContent();

		_goldReward.SetActive(isGoldRewardVisible);
		_keyReward.SetActive(isKeyRewardVisible);
		_livesBroken.SetActive(livesBroken);

		// Any visible item switches the text to the rewards layout; only a result with nothing to
		// show uses the other position.
		if (isGoldRewardVisible || isKeyRewardVisible || livesBroken || !_rewardPanel.isContentEmpty)
		{
			_textLabel.transform.localPosition = _textLabelWithRewardsPos;
		}
		else
		{
			_textLabel.transform.localPosition = _textLabelWithoutRewardsPos;
		}
	}

	protected override void onWindowShow()
	{
		setText();
		setRewards();

		// avatar
		if (_playerAvatar != null && _defaultAvatar != null)
		{
			// The player avatar stays hidden until the load callback decides between the loaded
			// texture, the unit texture and the default widget.
			_playerAvatar.ui_setActiveRec(false);
			GameCore.Instance.GetComponent<Social.SocialNetworkApi>()
				.LoadAvatar(battleResult.Agressor.Avatar, 0,
				(p, data) => _onAvatarImageLoaded(_playerAvatar, _defaultAvatar, data, battleResult.Agressor.UnitAvatar));
		}

		oneButtonPanel.ui_setActiveRec(mode == Mode.OneButton);
		dialogPanel.ui_setActiveRec(mode == Mode.Dialog);

		EoUIRoot.get<ResourcesPanel>().show(
			WindowMode.Animated);
	}

	private void _createChest()
	{
		// The background collider is turned off before the spawn animation and the arena's chest
		// display start.
		backgroundCollider.ui_setActiveRec(false);
		playAnimation(EVT_CHEST);
		arenaMain.ShowChest();
	}

	/// <summary>
	/// Draft and CustomBoss results always go to the review window, and returning true stops the
	/// click chain.
	/// </summary>
	private bool _checkBattleReview()
	{
		switch (battleResult.BattleType)
		{
			case BattleType.Draft:
			case BattleType.CustomBoss:
			{
				hide(WindowMode.NotAnimated);
				EoUIRoot.get<ResourcesPanel>().hide(WindowMode.NotAnimated);
				EoUIRoot.get<BattleDraftReviewWindow>().show(arenaMain, battleResult, battleResult.BattleType);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// On a PvP defeat or draw with a chest but no chest controller, the window hides at once and
	/// the explosion plays. When it finishes, every pending ChestCollectedTask is removed before
	/// onCompleted runs.
	/// </summary>
	private bool _checkChestExplosion(Action onCompleted)
	{
		switch (battleResult.BattleEnd)
		{
			case BattleEndType.Defeat:
			case BattleEndType.Draw:
			{
				if (battleResult.BattleType == BattleType.PvP && Battle.CurrentChest != null && !arenaMain.ChestController)
				{
					arenaMain.ShowChestExplosion(() =>
					{
						GameCore.Session.TaskManager.removeTasks(task => task.GetType() == typeof(ChestCollectedTask));
						onCompleted();
					});
					hide(WindowMode.Animated);
					return true;
				}
				break;
			}
		}
		return false;
	}

	/// <summary>
	/// For PvP and Boss the tests run in order. A full set of keys without a controller spawns the
	/// chest; a first chest opens ChestFoundWindow. With all keys and a controller,
	/// ChestFoundWindow opens unless this is the last chest, in which case onCompleted runs. A true
	/// result means the caller must stop.
	/// </summary>
	private bool _checkCreateChest(Action onCompleted)
	{
		switch (battleResult.BattleType)
		{
			case BattleType.PvP:
			case BattleType.Boss:
			{
				if (Battle.CurrentChest != null && Battle.CurrentChest.hasAllKeys && !arenaMain.ChestController)
				{
					_createChest();
					hide(WindowMode.Animated);
					return true;
				}

				if (Battle.FirstChest)
				{
					hide(WindowMode.NotAnimated);
					EoUIRoot.get<ResourcesPanel>().hide(WindowMode.NotAnimated);
					EoUIRoot.get<ChestFoundWindow>().show(arenaMain);
					return true;
				}

				if (Battle.CurrentChest != null && Battle.CurrentChest.hasAllKeys)
				{
					if (arenaMain.ChestController)
					{
						if (!Battle.CurrentChest.isLastChest)
						{
							hide(WindowMode.NotAnimated);
							EoUIRoot.get<ResourcesPanel>().hide(WindowMode.NotAnimated);
							EoUIRoot.get<ChestFoundWindow>().show(arenaMain);
						}
						else
						{
							onCompleted();
						}
					}
					else
					{
						_createChest();
						hide(WindowMode.Animated);
					}
					return true;
				}
				break;
			}
		}
		return false;
	}

	protected void _onContinueClick()
	{
		// Moves on to the next battle with an animated hide; chest paths that finish later call it
		// themselves.
		Action next = () =>
		{
			arenaMain.NextBattle();
			hide(WindowMode.Animated);
		};

		if (_checkBattleReview())
		{
			return;
		}

		if (_checkChestExplosion(next))
		{
			return;
		}

		if (_checkCreateChest(next))
		{
			return;
		}

		// Whenever a chest exists in PvP or Boss, both branches lead to NextBattle with an
		// unanimated hide instead of next's animated one.
		switch (battleResult.BattleType)
		{
			case BattleType.PvP:
			case BattleType.Boss:
			{
				if (Battle.CurrentChest != null)
				{
					if (!Battle.CurrentChest.isLastChest || !Battle.CurrentChest.hasAllKeys)
					{
						arenaMain.NextBattle();
						hide(WindowMode.NotAnimated);
						return;
					}
				}

				if (Battle.CurrentChest != null)
				{
					arenaMain.NextBattle();
					hide(WindowMode.NotAnimated);
					return;
				}

				break;
			}
		}

		next();
	}

	protected void _onQuitClick()
	{
		// Quitting queues the exit to the metagame as a transition task instead of calling it
		// directly.
		Action next = () =>
		{
			Logic.TransitionTask.addTransitionTask(() => arenaMain.ExitToMetagame());
		};

		if (_checkBattleReview())
		{
			return;
		}

		if (_checkChestExplosion(next))
		{
			return;
		}

		if (_checkCreateChest(next))
		{
			return;
		}

		next();
	}

	private void _onAddFriendButtonClick(GameObject go)
	{
		if (GameCore.Session.IsValid)
		{
			// Sends the request for the first defender, with the Id cast to uint, and only while
			// the session is valid.
			GameCore.Session.SocialManager.SendFriendRequest((uint)battleResult.Defenders[0].Id);
		}
	}

	/// <summary>
	/// A null texture falls back to the unit texture name, and to the default widget when that name
	/// is empty. With a radius of 40.5 the widget is 80 by 80, _radius becomes 36.45, the scales
	/// are 81 and the centers are 40 after integer division.
	/// </summary>
	private void _onAvatarImageLoaded(UITexture widget, UIWidget defaultWidget, Texture2D textureData, string unitTexture)
	{
		widget.ui_setActiveRec(true);
		defaultWidget.ui_setActiveRec(false);

		// Check avatar
		if (textureData == null)
		{
			if (string.IsNullOrEmpty(unitTexture))
			{
				widget.ui_setActiveRec(false);
				defaultWidget.ui_setActiveRec(true);
			}
			else
			{
				widget.textureName = unitTexture;
			}
		}
		else
		{
			widget.mainTexture = textureData;
		}

		widget.width = ((int)_avatarRadius) * 2;
		widget.height = ((int)_avatarRadius) * 2;

		if (widget.material)
		{
			widget.material.SetFloat("_radius", _avatarRadius * 0.9f);
			widget.material.SetFloat("_scaleX", _avatarRadius * 2);
			widget.material.SetFloat("_scaleY", _avatarRadius * 2);
			widget.material.SetFloat("_centerX", widget.width / 2);
			widget.material.SetFloat("_centerY", widget.height / 2);
		}
	}

	/// <summary>
	/// Checks the victory window before the defeat window and returns null when neither is active.
	/// </summary>
	public static BattleDebriefingWindowBase getCurrentWindow()
	{
		var window = (BattleDebriefingWindowBase)EoUIRoot.get<BattleDebriefingWindowVictory>();
		if (window.isActive())
			return window;

		window = (BattleDebriefingWindowBase)EoUIRoot.get<BattleDebriefingWindowDefeat>();
		if (window.isActive())
			return window;

		return null;
	}

	public enum Mode
	{
		OneButton,
		Dialog
	}
}
