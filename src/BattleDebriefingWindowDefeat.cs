/*
 * Defeat variant of the debriefing window. It picks a title and a defeat text that depends on the
 * battle type. In Dialog mode it then turns the next button into either a fight-again button or a
 * buy-a-life button, each with its own handler. onAwake wires the ok and quit buttons to the
 * callbacks stored by the base setData methods.
 */
using System;
using static Veltelix.Common.TextStorage;
using Veltelix.Battle;
using Ether;
using UnityEngine;
using Veltelix.Common;
using Common;

public class BattleDebriefingWindowDefeat : BattleDebriefingWindowBase
{
	#region Log

	private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(BattleDebriefingWindowDefeat));

	#endregion

	#region Text link

	/// <summary>
	/// Both strings start empty and are filled by CreateLinks from the LinkAttribute keys when the
	/// static constructor runs.
	/// </summary>
	[LinkAttribute("next_fight_label")]
	private static string s_next_fight_label = string.Empty;
	[LinkAttribute("buy_key")]
	private static string s_buy_key = string.Empty;

	#endregion

	#region Localization variables

	private static readonly string LOC_TITLE_DEFEAT = "BattleDebriefing_TitleDefeat";
	private static readonly string LOC_TEXT_NORMAL_DEFEAT = "BattleDebriefing_TextNormalDefeat";
	private static readonly string LOC_TEXT_BOSS_DEFEAT = "BattleDebriefing_TextBossDefeat";
	private static readonly string LOC_TEXT_INVASION_AGRESSION_DEFEAT = "BattleDebriefing_TextInvasionAgressionDefeat";
	private static readonly string LOC_TEXT_DUNGEON_DEFEAT = "BattleDebriefing_TextDungeonDefeat";

	#endregion

	static BattleDebriefingWindowDefeat()
	{
		TextStorage.CreateLinks(typeof(BattleDebriefingWindowDefeat));
	}

	#region UI references

	[SerializeField] private UIButton2 _nextBattleButton;
	[SerializeField] private UILabel _nextBattleButtonLabel;
	[SerializeField] private UILabel _nextBattlePriceLabel;
	[SerializeField] private UISprite _nextBattlePriceEther;
	[SerializeField] private UISprite _nextBattlePriceHeart;
	[SerializeField] private UISprite _buyHeartIcon;

	#endregion

	private enum NextButtonMode
	{
		NextFight,
		BuyHeart
	}

	private NextButtonMode _nextButtonMode;

	/// <summary>
	/// Setting the mode also relabels the button and replaces its onAction, so the mode and the
	/// handler stay in step.
	/// </summary>
	private NextButtonMode nextButtonMode
	{
		get
		{
			return _nextButtonMode;
		}
		set
		{
			_nextButtonMode = value;

			switch (_nextButtonMode)
			{
				case NextButtonMode.NextFight:
					SetFightAgainButton();
					break;
				case NextButtonMode.BuyHeart:
					SetBuyHeartButton();
					break;
			}
		}
	}

	protected override void setText()
	{
		// The text depends on the first defender existing; battle types without a case keep
		// whatever text the label already had.
		var friendName = battleResult.Defenders[0].Name;

		_titleLabel.text = TextStorage.GetText(LOC_TITLE_DEFEAT);

		switch (battleResult.BattleType)
		{
			case BattleType.PvP:
			case BattleType.RatingPvP:
			case BattleType.Draft:
				_textLabel.label.text = TextStorage.ParseAndFormat(LOC_TEXT_NORMAL_DEFEAT, friendName);
				break;

			case BattleType.Boss:
			case BattleType.CustomBoss:
				_textLabel.label.text = TextStorage.GetText(LOC_TEXT_BOSS_DEFEAT);
				break;

			case BattleType.PortalPvP:
				_textLabel.label.text = TextStorage.GetText(LOC_TEXT_INVASION_AGRESSION_DEFEAT);
				break;

			case BattleType.Dungeon:
				_textLabel.label.text = TextStorage.GetText(LOC_TEXT_DUNGEON_DEFEAT);
				break;
		}

		_textLabel.calculateNow = true;
	}

	protected override void onWindowShow()
	{
		base.onWindowShow();

		if (mode == Mode.Dialog)
		{
			// Buying is offered only with no lives left, fewer purchases than lifeSeqLimit and no
			// current chest. With 0 lives, 2 purchases and a limit of 3, the button becomes
			// BuyHeart; at 3 purchases it is NextFight. In OneButton mode the button is not
			// reconfigured.
			if (UserData.Stats.Lives < 1 && UserData.CurrentMissionData.LifeBoughtTimes < GameParamStorage.storeParam.lifeSeqLimit && Battle.CurrentChest == null)
			{
				nextButtonMode = NextButtonMode.BuyHeart;
			}
			else
			{
				nextButtonMode = NextButtonMode.NextFight;
			}
		}
	}

	/// <summary>
	/// With no lives left it shows an info message and plays the release sound without continuing;
	/// otherwise it hides and runs onContinueCallback, which only Dialog mode sets.
	/// </summary>
	private void OnNextFight()
	{
		EtherWorldEconomicsManager.Receipt buyRepickReceipt = EtherWorldEconomicsManager.getReceipt(EtherWorldEconomicsManager.ItemType.PVP_REPICK);
		if (UserData.Stats.Lives < 1)
		{
			EtherGUI.LogicTasksWrap.queueInfoMessageTask(TextStorage.GetText("FusionWindow_NotEnoughGold"), String.Empty, String.Empty, null);
			Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BUTTON_RELEASE);
		}
		else
		{
			hide(WindowMode.Animated);
			onContinueCallback();
		}
	}

	/// <summary>
	/// The window continues only when the receipt is affordable and buyItem succeeds; a failed
	/// purchase leaves it open. Too little currency opens the offer with the receipt's ETHER
	/// amount.
	/// </summary>
	private void OnBuyHeart()
	{
		EtherWorldEconomicsManager.Receipt buyRepickReceipt = EtherWorldEconomicsManager.getReceipt(EtherWorldEconomicsManager.ItemType.LIFE);
		if (buyRepickReceipt.hasEnough())
		{
			if (EtherWorldEconomicsManager.buyItem(EtherWorldEconomicsManager.ItemType.LIFE))
			{
				hide(WindowMode.Animated);
				onContinueCallback();
			}
		}
		else
		{
			MetagameGui.TransitionToEtherOffer((int)buyRepickReceipt.get(SharedTypes.UserResource.ETHER));
			Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BUTTON_RELEASE);
		}
	}

	private void SetFightAgainButton()
	{
		_nextBattleButtonLabel.text = s_next_fight_label;
		_nextBattlePriceLabel.ui_setActiveRec(false);
		_buyHeartIcon.ui_setActiveRec(false);
		_nextBattlePriceEther.ui_setActiveRec(false);
		_nextBattlePriceHeart.ui_setActiveRec(false);
		_nextBattleButton.onAction = OnNextFight;
	}

	private void SetBuyHeartButton()
	{
		_nextBattleButtonLabel.text = s_buy_key;
		// The price shown is the first non-zero value of the LIFE receipt, next to the ether
		// sprite; the heart sprite stays hidden.
		_nextBattlePriceLabel.text = EtherWorldEconomicsManager
			.getReceipt(EtherWorldEconomicsManager.ItemType.LIFE)
			.getFirstNonZeroValue().ToString();
		_nextBattlePriceLabel.ui_setActiveRec(true);
		_buyHeartIcon.ui_setActiveRec(true);
		_nextBattlePriceEther.ui_setActiveRec(true);
		_nextBattlePriceHeart.ui_setActiveRec(false);
		_nextBattleButton.onAction = OnBuyHeart;
	}

	protected override void onAwake()
	{
		base.onAwake();

		// Handlers are added with +=, and okButtonHandler and onQuitCallback are called without
		// null checks, so the matching setData call must have supplied them.
		okButton.onAction += () =>
			{
				okButtonHandler();
				hide(WindowMode.Animated);
			};

		quitButton.onAction += () =>
		{
			onQuitCallback();
			hide(WindowMode.Animated);
		};

		// Back is bound to both buttons, and only the panel for the current mode is active.
		bindInputEvent(InputEvent.ButtonBack, okButton);
		bindInputEvent(InputEvent.ButtonBack, quitButton);
	}
}
