/*
 * Victory variant of the debriefing window. It builds a title and a text per battle type, and can
 * append a line about the alive-units gold bonus. After the base show, PvP-type battles check
 * whether the first defender is in the player's friend list. If so, a share panel and a close
 * panel replace the ok button. onAwake wires every button, and the close button enters the base
 * continue chain.
 */
using Veltelix.Battle;
using UnityEngine;
using Veltelix.Common;
using Common;
using LogicEvents = Ether.Events;
using System;

public class BattleDebriefingWindowVictory : BattleDebriefingWindowBase
{
	#region Log

	private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(BattleDebriefingWindowVictory));

	#endregion

	#region Localization variables

	private static readonly string LOC_TITLE_VICTORY = "BattleDebriefing_TitleVictory";
	private static readonly string LOC_TEXT_NORMAL_VICTORY = "BattleDebriefing_TextNormalVictory";
	private static readonly string LOC_TEXT_BOSS_VICTORY = "BattleDebriefing_TextBossVictory";
	private static readonly string LOC_TEXT_INVASION_AGRESSION_VICTORY = "BattleDebriefing_TextInvasionAgressionVictory";
	private static readonly string LOC_TEXT_ALL_UNITS_ALIVE = "BattleDebriefing_TextFlawlessVictory";
	private static readonly string LOC_TEXT_TWO_UNITS_ALIVE = "BattleDebriefing_TwoUnitsAlive";
	private static readonly string LOC_TEXT_ONE_UNIT_ALIVE = "BattleDebriefing_OneUnitsAlive";
	private static readonly string LOC_TEXT_NO_GOLD_BONUS = "BattleDebriefing_NoGoldBonus";
	private static readonly string LOC_TEXT_DUNGEON_VICTORY = "BattleDebriefing_TextDungeonVictory";

	#endregion

	protected override void setText()
	{
		var friendName = battleResult.Defenders[0].Name;

		// The same bonus value is added to the gold total in setRewards.
		var aliveUnitsGoldBalance = battleResult.AliveUnitsGoldBonus;

		var reward = Battle.VictoryReward;

		// Title
		_titleLabel.text = TextStorage.GetText(LOC_TITLE_VICTORY);

		// Text
		var aliveUnitsText = LOC_TEXT_ALL_UNITS_ALIVE;


		// The all-alive key is the default and is replaced for 2 or 1 survivors; a bonus of zero
		// or less overrides it with the no-bonus key. A count of 2 with a bonus of 15 formats the
		// two-units key with 15, and a count of 3 with a bonus of 0 gives the no-bonus key.
		if (battleResult.AliveUnitsCount == 2)
		{
			aliveUnitsText = LOC_TEXT_TWO_UNITS_ALIVE;
		}
		else if (battleResult.AliveUnitsCount == 1)
		{
			aliveUnitsText = LOC_TEXT_ONE_UNIT_ALIVE;
		}

		if (aliveUnitsGoldBalance <= 0)
		{
			aliveUnitsText = LOC_TEXT_NO_GOLD_BONUS;
		}

		// The bonus line is appended only for battle types where this parameter allows it; boss
		// types never get one.
		var isAliveUnitBonusEnabled = GameParamStorage.btlRewardParam.IsAliveUnitBonusEnabled(battleResult.BattleType);

		switch (battleResult.BattleType)
		{
			case BattleType.PvP:
			case BattleType.RatingPvP:
			case BattleType.Draft:
			{
				_textLabel.label.text = TextStorage.ParseAndFormat(LOC_TEXT_NORMAL_VICTORY, friendName);
				if (isAliveUnitBonusEnabled && !String.IsNullOrEmpty(aliveUnitsText))
				{
					_textLabel.label.text += String.Format("\n {0}", TextStorage.ParseAndFormat(aliveUnitsText, aliveUnitsGoldBalance));
				}
				break;
			}

			case BattleType.Boss:
			case BattleType.CustomBoss:
				_textLabel.label.text = TextStorage.GetText(LOC_TEXT_BOSS_VICTORY);
				break;
			case BattleType.PortalPvP:
			{
				_textLabel.label.text = TextStorage.ParseAndFormat(LOC_TEXT_INVASION_AGRESSION_VICTORY, friendName);
				if (isAliveUnitBonusEnabled && !String.IsNullOrEmpty(aliveUnitsText))
				{
					_textLabel.label.text += String.Format("\n {0}", TextStorage.ParseAndFormat(aliveUnitsText, aliveUnitsGoldBalance));
				}
				break;
			}

			case BattleType.Dungeon:
			{
				_textLabel.label.text = TextStorage.ParseAndFormat(LOC_TEXT_DUNGEON_VICTORY, friendName);
				if (isAliveUnitBonusEnabled && !String.IsNullOrEmpty(aliveUnitsText))
				{
					_textLabel.label.text += String.Format("\n {0}", TextStorage.ParseAndFormat(aliveUnitsText, aliveUnitsGoldBalance));
				}
				break;
			}
		}
		_textLabel.calculateNow = true;
	}

	protected override void onWindowShow()
	{
		base.onWindowShow();

		BattleHero enemy = battleResult.Defenders[0];
		bool showShare = false;
		// Reset on each show so a share can only carry the defender found in this debriefing.
		EnemyFBId = null;

		Debug.Log("[OpenGraph] battleResult.BattleType " + battleResult.BattleType.ToString());
		Debug.Log("[OpenGraph] enemy " + ((enemy != null) ? "is not null" : "is null"));
		Debug.Log("[OpenGraph] GameCore.Session " + ((GameCore.Session != null) ? "is not null" : "is null"));
		Debug.Log("[OpenGraph] GameCore.Session.IsValid " + GameCore.Session.IsValid.ToString());
		Debug.Log("[OpenGraph] GameCore.Session.SocialManager " + ((GameCore.Session.SocialManager != null) ? "is not null" : "is null"));
		Debug.Log("[OpenGraph] enemy.FBId " + ((!String.IsNullOrEmpty(enemy.FBId)) ? enemy.FBId : "is null"));

		if (battleResult.BattleType == BattleType.PvP || battleResult.BattleType == BattleType.RatingPvP || battleResult.BattleType == BattleType.PortalPvP)
		{
			if (enemy != null && GameCore.Session != null && GameCore.Session.IsValid && GameCore.Session.SocialManager != null && !String.IsNullOrEmpty(enemy.FBId))
			{
				foreach (var friend in GameCore.Session.SocialManager.friendLists.friendList)
				{
					// The friend entry's id is compared with the enemy Id cast to ulong; the first
					// match enables sharing and stops the loop.
					if (friend.friend_Id == (ulong)enemy.Id)
					{
						EnemyFBId = enemy.FBId;
						Debug.Log("[OpenGraph] friend found " + friend.friend_Id);
						showShare = true;
						break;
					}
					else
					{
						Debug.Log("[OpenGraph] friend not fit " + friend.friend_Id);
					}
				}

				if (!showShare)
				{
					Debug.Log("[OpenGraph] friend not found " + enemy.Id);
				}
			}
		}

		SetShareButtonActive(showShare);
	}

	[SerializeField]
	private GameObject _shareButtonPanel;
	[SerializeField]
	private UIButton2 _shareButton;

	[SerializeField]
	private GameObject _closeButtonPanel;
	[SerializeField]
	private UIButton2 _closeButton;

	/// <summary>
	/// Set only when the enemy is matched in the friend list, and then carried by the share event.
	/// </summary>
	private string EnemyFBId = null;

	protected override void onAwake()
	{
		base.onAwake();

		okButton.onAction += () =>
		{
			// Unlike the defeat window, this handler skips a null okButtonHandler and only hides.
			if (okButtonHandler != null) okButtonHandler();
			hide(WindowMode.Animated);
		};

		continueButton.onAction += () =>
		{
			onContinueCallback();
			hide(WindowMode.Animated);
		};

		quitButton.onAction += () =>
		{
			onQuitCallback();
			hide(WindowMode.Animated);
		};

		_shareButton.onAction += () =>
		{
			OnShareButtonClick();
			hide(WindowMode.Animated);
		};

		// Close routes into the base continue chain, so it can still trigger the review, chest
		// explosion or chest creation paths.
		_closeButton.onAction += () =>
		{
			_onContinueClick();
		};

		bindInputEvent(InputEvent.ButtonBack, okButton);
		bindInputEvent(InputEvent.ButtonBack, quitButton);
	}

	/// <summary>
	/// The share and close panels are shown or hidden together, and the ok button is always in the
	/// opposite state.
	/// </summary>
	private void SetShareButtonActive(bool active)
	{
		_shareButtonPanel.ui_setActiveRec(active);
		_closeButtonPanel.ui_setActiveRec(active);
		okButton.gameObject.ui_setActiveRec(!active);
	}

	/// <summary>
	/// The event is dispatched only when both heroes exist. The ok action then runs the ok handler
	/// and hides, so the share button's own hide follows a hide that has already happened.
	/// </summary>
	private void OnShareButtonClick()
	{
		BattleHero agressor = battleResult.Agressor;
		BattleHero defender = battleResult.Defenders[0];
		if (agressor != null && defender != null)
			GameCore.Session.globalEventSystem.dispatch(new LogicEvents.WinFBProfileEventData(EnemyFBId));
		okButton.onAction();
	}
}
