/*
 * Runs the pre-battle briefing window shown over the arena before a fight. On show it fills the
 * gold reward, streak and price displays from the static Battle state and economics receipts. It
 * then lets _setButtons decide which of the repick, battle, retreat and deck-building buttons are
 * visible, by battle type and feature flags. Button handlers forward to the ArenaMain given
 * through setData, so setData must run before the window is shown, because almost every path
 * dereferences arena. m_repicking is shared state: a defender repick sets it, it hides the action
 * buttons, and the repick completion callback clears it and rebuilds the buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Veltelix.Battle;
using SharedTypes;
using Logic;
using Veltelix.Common;
using Veltelix.BattleLogic;
using Audio;
using Ether;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using Extensions;

public class BattleBriefing : UIWindow
	{
		[SerializeField][GameTagAttribute(Tag_UIForm.BattleBriefing_RepickEnemy)] private UIButton2 _repickButton;
        [SerializeField][GameTagAttribute(Tag_UIForm.BattleBriefing_RepickPlayer)] private UIButton_new _repickAgressorButton;
		[SerializeField][GameTagAttribute(Tag_UIForm.BattleBriefing_StartBattle)] private UIButton2 _battleButton;
		[SerializeField][GameTagAttribute(Tag_UIForm.BattleBriefing_Retreat)] private UIButton2 _retreatButton;
		[SerializeField][GameTagAttribute(Tag_UIForm.BattleBriefing_EtherlordsHand)] private UIButtonSwitch _etherlordsHandButton;
        [SerializeField][GameTagAttribute(Tag_UIForm.BattleBriefing_Deckbuilding)] private UIButton2 _deckBuildingButton;
		[SerializeField]private UILabel _repickPriceLabel;
		[SerializeField]private UILabel _etherlordsHandPriceLabel;
		[SerializeField]private Transform _etherlordsHandPriceRoot;

        [SerializeField]private BattleRewardPanel _rewardPanel;
        [SerializeField]private GameObject _rewardParentObject;
        [SerializeField]private GameObject _goldRewardObject;
        [SerializeField]private GameObject _streakObject;
        [SerializeField]private UILabel _goldRewardLabel;
        [SerializeField]private UILabel _streakLabel;
        [SerializeField]private BitmapMeshText _bossPopupText;

		/// <summary>
		/// True from the start of a RepickDefender call until its completion callback runs. While
		/// true, repick and retreat clicks are ignored and _setButtons hides the action buttons.
		/// </summary>
		private bool m_repicking = false;
        /// <summary>
        /// Captured once in onAwake and written back on every show, so the hand button always
        /// starts from its awake-time position.
        /// </summary>
        private Vector3 m_etherlordHandStartPosition;

		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(BattleBriefing));

		//*************************************Streak*********
		private static readonly int LOC_IDX_STREAK_TMPL  = 0;
		private static readonly int LOC_IDX_STREAK_ONE_LEFT_TMPL  = 1;

		private static UIForm.Event FORM_EVENT_BOSS_POPUP = UIForm.Event.get("boss_popup");
		private static UIForm.Event FORM_EVENT_ROUND_POPUP = UIForm.Event.get("boss_round");
        private static UIForm.Event FORM_EVENT_ETHERLORDS_HAND_USED = UIForm.Event.get("etherlords_hand_used");

		/// <summary>
		/// Registers the form events this window animates or listens to; of these, onEvent acts
		/// only on the board-change event.
		/// </summary>
		protected override void onInitEvents()
		{
			registerEvent(FORM_EVENT_BOSS_POPUP);
			registerEvent(FORM_EVENT_ROUND_POPUP);

            registerEvent(FORM_EVENT_ETHERLORDS_HAND_USED);

			registerEvent(EoUIRoot.EVT_BRIEFING_BOARD_CHANGE);

			registerEvent(EoUIRoot.EVT_START_BATTLE_PRESSED);
			registerEvent(EoUIRoot.EVT_DECKBUILDING_ENABLED);
			registerEvent(EoUIRoot.EVT_DECKBUILDING_DISABLED);
		}

		public ArenaMain arena { get; private set; }

		/// <summary>
		/// Hands out the battle button's action only when units are not loading asynchronously and
		/// the button is both enabled and has an enabled collider; otherwise it returns null, so
		/// callers must check for null.
		/// </summary>
		public Action getButtleButtonListener()
		{
			if (!arena.AsyncLoadUnitsCoroutinePlaying)
			{
				if (_battleButton.isEnabled && _battleButton.collider.enabled)
				{
					return _battleButton.onAction;
				}
			}
			return null;
		}

		private void _onRepickButtonClick()
		{
			if (arena == null) Debug.LogError("arena is null");

			// Drops the click while a repick is in flight or units are still loading, so two
			// repicks never overlap.
			if (m_repicking
				|| arena.AsyncLoadUnitsCoroutinePlaying)
			{
				return;
			}

			switch (Battle.Type)
			{
				case Veltelix.Battle.BattleType.PvP:
				Ether.EtherWorldEconomicsManager.Receipt receipt = Ether.EtherWorldEconomicsManager.getReceipt(Ether.EtherWorldEconomicsManager.ItemType.PVP_REPICK);
				// A PvP repick goes ahead only if the receipt is affordable and paying it would
				// not spend the last life. For example, a price that includes a life with Lives ==
				// 1 is refused and falls through to the heart offer.
				if (receipt.hasEnough() && !(receipt.get(UserResource.LIVES) > 0 && UserData.Stats.Lives <= 1))
				{
					Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_BRIEFING_REPICK);
					m_repicking = true;
					arena.RepickDefender(false, () =>
						{
							m_repicking = false;
							this._setButtons();
						}
					);
				}
				else
				{
					// While the number of lives bought stays below the store limit, the heart
					// offer window opens and its onBuy callback performs the repick after the
					// purchase; otherwise an info message is shown.
					if (UserData.CurrentMissionData.LifeBoughtTimes < GameParamStorage.storeParam.lifeSeqLimit)
					{
						HeartOfferWindow store = EoUIRoot.get<HeartOfferWindow>();
						store.show();
						store.onBuy = () =>
						{
							m_repicking = true;
							arena.RepickDefender(false, () =>
								{
									m_repicking = false;
									this._setButtons();
								}
							);
						};
					}
					else
					{
						EtherGUI.LogicTasksWrap.queueInfoMessageTask(TextStorage.GetText("max_lives_bought"), String.Empty, String.Empty);
						SoundManager.Singleton.PlaySoundOneShot(MgSound.BUTTON_RELEASE);
					}
				}
					break;
				case Veltelix.Battle.BattleType.Draft:
					// A Draft repick is free and passes true to RepickDefender.
					m_repicking = true;
					arena.RepickDefender(true, () =>
						{
							m_repicking = false;
							this._setButtons();
						}
					);
					break;
			}

			// Runs straight after a repick starts, so the buttons hide at once while m_repicking
			// is true; on the refused paths it only refreshes them.
			this._setButtons();
        }

        private void _onBattleButtonClick()
        {
			_startBattle();
		}

        public void SetEtherlordsHandEnabled(bool enabled)
        {
        }

		/// <summary>
		/// No-op while units load. Otherwise it starts the battle and fires
		/// EVT_START_BATTLE_PRESSED for other listeners, then refreshes the top panel's player
		/// info.
		/// </summary>
		private void _startBattle()
		{
            if (!arena.AsyncLoadUnitsCoroutinePlaying)
			{
                arena.StartBattle();
                SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_BRIEFING_START_BAT);
				EoUIRoot.fireEvent(EoUIRoot.EVT_START_BATTLE_PRESSED);
				EoUIRoot.get<BattleTopPanel>().setPlayersInfo();
			}
		}

		private void _onRetreatButtonClick()
		{
			if(!m_repicking
				&& !arena.AsyncLoadUnitsCoroutinePlaying)
			{
				EoUIRoot.get<BuffEffectWidget>().hideEffect();
				SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_BRIEFING_RETREAT);
				// The retreat itself is deferred to a transition task instead of running inside
				// the click.
				TransitionTask.addTransitionTask(arena.RetreatFromBriefing);
			}
		}

		private void _onDeckbuildingButtonBlick()
		{
			arena.DragController.StartDeckbuilding();
		}

        private void _onEtherlordsHandButtonClick()
        {
			// The hand starts the battle right after a purchase, so it is allowed only when the
			// battle button itself is active and enabled and units are not loading.
			if(!UIForm.ui_isActive(_battleButton) || !_battleButton.isEnabled || arena.AsyncLoadUnitsCoroutinePlaying)
			{
				return;
			}

			// Disabled before the purchase attempt, so a second click cannot buy twice.
			_etherlordsHandButton.setEnabledAndSample(false);

            var price = Ether.EtherWorldEconomicsManager.getReceipt(Ether.EtherWorldEconomicsManager.ItemType.HERO_ABILITY);
            Action buy = () =>
            {
                // buyItem performs the charge. Only on success are the ability used, the animation
                // and sound played, the crystal price logged, and the battle started.
                if (Ether.EtherWorldEconomicsManager.buyItem(Ether.EtherWorldEconomicsManager.ItemType.HERO_ABILITY))
                {
                    arena.UseHeroAbility();
                    playAnimation(FORM_EVENT_ETHERLORDS_HAND_USED);
                    SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_BRIEFING_EHAND);

                    Kontagent.BattleActionLog.OnHeroAbilityUsed((int)price.get(UserResource.CRYSTALS));

                    _startBattle();
                }
            };

            // If the ability can't be used, nothing else happens. If it is unaffordable, an online
            // player with a valid session gets the crystals offer; anyone else gets the offline
            // message.
            if (arena.CanUseHeroAbility)
            {
                if (price.hasEnough())
                {
                    buy();
                }
                else if (RemoteWebService.IsOnline && GameCore.Session.IsValid)
                {
                    Logic.OffersLogic.triggerCrystalsOfferSlot();
                }
                else
                {
                    EtherGUI.LogicTasksWrap.queueInfoMessageTask(TextStorage.GetText("crystals_offline"), String.Empty, String.Empty);
                }
            }
        }

		/// <summary>
		/// Rebuilds the reward, streak, price and popup parts of the window from the current Battle
		/// state, then refreshes the buttons. It runs on show and on every board change.
		/// </summary>
		private void _setContent()
		{
			_rewardPanel.clearData();

			bool hasRewards = true;
			bool hasStreak = true;
			if (arena.CanUseHeroAbility)
			{
				sampleAnimation(FORM_EVENT_ETHERLORDS_HAND_USED, UIForm.SampleMethod.FirstFrame );
			}

            EoUIRoot.get<BattleTopPanel>().setPlayersInfo();
			if (GameCore.Session.sceneMode == SceneMode.Lobby)
			{
				UIForm.ui_setActiveRec(_rewardParentObject, false);
			}
			else
			{
				// Gold is the victory reward plus every gold entry of a dungeon reward; for
				// example, 100 victory gold and a 20 gold dungeon entry give 120.
				int goldReward = Battle.VictoryReward != null ? Battle.VictoryReward.Gold : 0;
				if (Battle.Type == Veltelix.Battle.BattleType.Dungeon)
				{
					foreach (ChestData.RewardResource.Instance resource in Battle.dungeonReward)
					{
						if (resource.Resource == UserResource.GOLD)
						{
							goldReward += resource.Value;
						}
					}
				}

				// The alive-unit bonuses count only when user stats and a current mission exist
				// and the reward params enable them for this battle type; otherwise both bonuses
				// are 0.
				bool alive = DataSync.UserStats != null && UserData.CurrentMission != null;
				int gold1 = !alive || !GameParamStorage.btlRewardParam.IsAliveUnitBonusEnabled(Battle.Type) ? 0 : UserData.CurrentMission.oneUnitAliveGoldBonus;
				int gold2 = !alive || !GameParamStorage.btlRewardParam.IsAliveUnitBonusEnabled(Battle.Type) ? 0 : UserData.CurrentMission.allUnitsAliveGoldBonus;
				// With bonuses 10 (one unit alive) and 30 (all alive) on 120 base gold, the label
				// reads "130-150". With no all-alive bonus it shows the plain localized base
				// value, and a zero total clears hasRewards.
				if (goldReward + gold2 > 0)
				{
					if (gold2 > 0)
					{
						this._goldRewardLabel.text = String.Format("{0}-{1}", goldReward + gold1, goldReward + gold2);
					}
					else
					{
						this._goldRewardLabel.applyLocalizeDefault(goldReward);
					}
				}
				else
				{
					hasRewards = false;
				}

				_rewardPanel.addBattleReward(Battle.VictoryReward);
				if (Battle.Type == Veltelix.Battle.BattleType.Dungeon)
				{
					_rewardPanel.addDungeonReward(Battle.dungeonReward);
				}
			}

			switch(Battle.Type)
			{
				case Veltelix.Battle.BattleType.Draft:
					UIForm.ui_setActiveRec(_rewardParentObject, false);

					this._repickPriceLabel.text = String.Empty;
	
					hasStreak = false;
						break;
				case Veltelix.Battle.BattleType.PvP:
					if (Battle.CurrentChest == null)
					{
						hasStreak = false;
					}
					else
					{
						// A key count at or above maxKeys wraps to 0, so a full chest shows a
						// whole new cycle. With maxKeys 5: keys 3 give 2 steps, keys 4 give 1 and
						// pick the one-left template, and keys 5 give 5.
						int currentStep = Battle.CurrentChest.currentKeys;
						if (currentStep >= ChestState.maxKeys)
						{
							currentStep = 0;
						}

						int stepCount = ChestState.maxKeys - currentStep;

						this._streakLabel.applyLocalize(stepCount == 1 ? LOC_IDX_STREAK_ONE_LEFT_TMPL : LOC_IDX_STREAK_TMPL, stepCount);
					}

					Ether.EtherWorldEconomicsManager.Receipt receiptRepickButton = Ether.EtherWorldEconomicsManager.getReceipt(Ether.EtherWorldEconomicsManager.ItemType.PVP_REPICK);

					// The repick price label shows the first non-zero amount in the receipt.
					this._repickPriceLabel.text = receiptRepickButton.getFirstNonZeroValue().ToString();
						break;
				case Veltelix.Battle.BattleType.Unknown:
				case Veltelix.Battle.BattleType.Boss:
				case Veltelix.Battle.BattleType.RatingPvP:
				case Veltelix.Battle.BattleType.PortalPvP:
				case Veltelix.Battle.BattleType.Dungeon:
				case Veltelix.Battle.BattleType.CustomBoss:
					hasStreak = false;
						break;
			}

			UIForm.ui_setActiveRec(_retreatButton, Battle.Reversable);
			// The hand button is hidden for CustomBoss and Draft battles; outside the lobby its
			// price is read only if it is still active.
			UIForm.ui_setActiveRec(_etherlordsHandButton, Battle.Type != Veltelix.Battle.BattleType.CustomBoss && Battle.Type != Veltelix.Battle.BattleType.Draft);

			var receiptHeroAbility = Ether.EtherWorldEconomicsManager.getReceipt(Ether.EtherWorldEconomicsManager.ItemType.HERO_ABILITY);
            SetEtherlordsHandEnabled(receiptHeroAbility.hasEnough());

			int price;
			if (GameCore.Session.sceneMode == SceneMode.Lobby)
			{
				_etherlordsHandButton.checkAndSetActiveRec(false);
			}
			else
            if (UIForm.ui_isActive(_etherlordsHandButton))
            {
				price = (int)receiptHeroAbility.get(UserResource.CRYSTALS);

				_etherlordsHandPriceLabel.text = receiptHeroAbility.get(UserResource.CRYSTALS).ToString();
				// The price root is hidden when the crystal price is 0.
				UIForm.ui_setActiveRec(_etherlordsHandPriceRoot, price > 0);
			}

			if (Battle.Type == Veltelix.Battle.BattleType.Boss || Battle.Type == Veltelix.Battle.BattleType.CustomBoss)
			{
				// For boss battles the popup waits 1.3 s on the first battle and 0.5 s after any
				// battle has finished.
				StartCoroutine(_showBossPopup(arena.Defender.Id, Battle.BattlesFinished > 0 ? 0.5f : 1.3f));
			}
		    
			_setButtons();

			// An empty reward panel also clears hasRewards, even when the gold label was filled.
			if(_rewardPanel.isContentEmpty)
			{
				hasRewards = false;
			}

			_rewardPanel.setContent();

			// The reward section stays only when rewards are allowed and gold, a streak or panel
			// content exists; otherwise the whole parent object is hidden.
			if (Battle.ShowRewards && (hasRewards || hasStreak || !_rewardPanel.isContentEmpty))
			{
				_streakObject.SetActive(hasStreak);
				_goldRewardObject.SetActive(hasRewards);
			}
			else
			{
                UIForm.ui_setActiveRec(_rewardParentObject, false);
            }
		}

		/// <summary>
		/// Exits when the boss has no popup text. On the last battle (BattlesFinished ==
		/// BattlesTotal - 1) it shows the boss text; earlier, it shows the wave text. For example,
		/// with 4 battles total and 1 finished, the wave format gets 2 and 3.
		/// </summary>
		private IEnumerator _showBossPopup(int bossId, float delay)
		{
			BossData bossData = BossData.Get(bossId);
			if (bossData == null || string.IsNullOrEmpty(bossData.Popup))
			{
				yield break;
			}

			if (delay > 0)
			{
				yield return new WaitForSeconds(delay);
			}

			if (Battle.BattlesFinished == Battle.BattlesTotal - 1)
			{
				_bossPopupText.Text = bossData.Popup;
				playAnimation(FORM_EVENT_BOSS_POPUP);
			}
			else
			{
				_bossPopupText.Text = TextStorage.ParseAndFormat("battle_briefing_pve_wave_popup", Battle.BattlesFinished+1, Battle.BattlesTotal-1);
				playAnimation(FORM_EVENT_ROUND_POPUP);
			}
		}

		public void setData(ArenaMain arena)
		{
			this.arena = arena;
		}

        /// <summary>
        /// Order matters here. Animations are sampled to their starting frames and content is set
        /// before traverseTree, applyTables and applyAligners, so layout works on the final active
        /// state.
        /// </summary>
        protected override void onWindowShow()
        {
            EoUIRoot.get<BattleTopPanel>().show(arena, true);
			EoUIRoot.get<CornerMenuWindow>().show(arena);
			EoUIRoot.get<ResourcesPanel>().show();

			sampleAnimation(FORM_EVENT_BOSS_POPUP, UIForm.SampleMethod.LastFrame );
			sampleAnimation(EoUIRoot.EVT_START_BATTLE_PRESSED, UIForm.SampleMethod.FirstFrame );
			sampleAnimation(UIForm.Event.hideEvent, UIForm.SampleMethod.FirstFrame );

			_setContent ();

            traverseTree();
            applyTables();
            applyAligners();

			GameCore.Session.globalEventSystem.dispatch(new Ether.Events.BattleBriefingEnterEvent());
			m_repicking = false;

            _etherlordsHandButton.transform.localPosition = m_etherlordHandStartPosition;
            // Runs after _setContent, so the feature flag has the last word on whether the hand
            // button is visible.
            var isHeroAbilityEnabled = GameCore.isFeatureEnabled(GameFeature.EtherlordsHand);
            _etherlordsHandButton.gameObject.SetActive(isHeroAbilityEnabled);

            Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BATTLE_BRIEFING_SHOW);
		}

		protected override void onWindowHidden()
        {
        }

		protected override void onEvent(UIForm.Event evt, params System.Object[] args)
		{
			// A board change reruns the content setup and retraverses the tree so new active
			// states are picked up.
			if (evt == EoUIRoot.EVT_BRIEFING_BOARD_CHANGE)
			{
				_setContent();
				traverseTree();
			}
		}

		private void _setButtons()
		{
			// During a repick, or when the defender has no units, repick, aggressor repick, battle
			// and retreat buttons are all hidden.
			if(m_repicking
				|| arena.Defender.Units.Count == 0)
			{
				UIForm.ui_setActiveRec(_repickButton, false);
                UIForm.ui_setActiveRec(_repickAgressorButton, false);
				UIForm.ui_setActiveRec(_battleButton, false);
				UIForm.ui_setActiveRec(_retreatButton, false);
			}
			else
			{
				switch(Battle.Type)
				{
					case Veltelix.Battle.BattleType.PvP:
					{
						if (!arena)
						{
							UIForm.ui_setActiveRec(_repickButton, false);
						}
						else
						{
							UIForm.ui_setActiveRec(_repickButton, true);
							UIForm.ui_setActiveRec(_battleButton, true);
						}

                        UIForm.ui_setActiveRec(_repickAgressorButton, false);
					}
						break;
					case Veltelix.Battle.BattleType.Draft:
					{
						UIForm.ui_setActiveRec(_repickButton, true);
						UIForm.ui_setActiveRec(_battleButton, true);
					}
						break;
					case Veltelix.Battle.BattleType.Unknown:
					case Veltelix.Battle.BattleType.Boss:
					case Veltelix.Battle.BattleType.RatingPvP:
					case Veltelix.Battle.BattleType.PortalPvP:
					case Veltelix.Battle.BattleType.Dungeon:
					case Veltelix.Battle.BattleType.CustomBoss:
					{
						UIForm.ui_setActiveRec(_repickButton, false);
                        UIForm.ui_setActiveRec(_repickAgressorButton, false);
                    } break;
				}

				// Retreat visibility here depends only on the feature flag.
				UIForm.ui_setActiveRec(_retreatButton, GameCore.isFeatureEnabled(GameFeature.BattleRetreat));
			}

			// Deck-building is offered for the listed battle types and hidden for Draft and any
			// other type.
			switch(Battle.Type)
			{
				case Veltelix.Battle.BattleType.PvP:
				case Veltelix.Battle.BattleType.Boss:
				case Veltelix.Battle.BattleType.RatingPvP:
				case Veltelix.Battle.BattleType.PortalPvP:
				case Veltelix.Battle.BattleType.Dungeon:
				case Veltelix.Battle.BattleType.CustomBoss:
				{
					UIForm.ui_setActiveRec(_deckBuildingButton, true);
					break;
				}
				case Veltelix.Battle.BattleType.Draft:
				default:
				{
					UIForm.ui_setActiveRec(_deckBuildingButton, false);
					break;
				}
			}

			// Feature flags run last, so they override every choice above.
			if (!GameCore.isFeatureEnabled(GameFeature.BattleRepick))
			{
				UIForm.ui_setActiveRec(_repickButton, false);
			}

			if (!GameCore.isFeatureEnabled(GameFeature.DeckBuilding))
			{
				UIForm.ui_setActiveRec(_deckBuildingButton, false);
			}
		}

		/// <summary>
		/// Does nothing for a Disabled button. Otherwise it pays the heal or resurrect price, shows
		/// a not-enough message if paying fails, and applies the effect to the button's unit.
		/// </summary>
		private void _onResurrectOrHealClick(ResurrectOrHealButton button)
		{
			if(button.state == ResurrectOrHealButton.State.Disabled)
				return;

			Ether.EtherWorldEconomicsManager.Receipt price = null;
			switch(button.state)
			{
				case ResurrectOrHealButton.State.Heal:
					price = SharedTypes.BattleProcessor.getUnitHealCost(); 
					break;
				case ResurrectOrHealButton.State.Resurrect:
					price = SharedTypes.BattleProcessor.getUnitResurrectionCost();
					break;
				default:
					break;
			}

			if (!price.hasEnough() || !price.tryAndPay())
			{
				EtherGUI.LogicTasksWrap.queueInfoMessageTask(TextStorage.GetText("FusionWindow_NotEnoughGold"), String.Empty, String.Empty);
				return;
			}

			Veltelix.Battle.Unit unit = button.unit;
			switch(button.state)
			{
			case ResurrectOrHealButton.State.Heal:
				Veltelix.BattleLogic.HealInfo hinfo = new Veltelix.BattleLogic.HealInfo(unit, unit, Veltelix.BattleLogic.AbilityType.Auto);
				// Heals exactly the missing health; for example, MaxHealth 50 and Health 20 heal
				// 30.
				hinfo.Value = unit.MaxHealth - unit.Health;
				unit.Heal(hinfo);
				break;
			case ResurrectOrHealButton.State.Resurrect:
				unit.Resurrect();
				break;
			default:
				break;
			}
			// Marks the button used and fires a board change on the tooltip window so it
			// refreshes.
			button.state = ResurrectOrHealButton.State.Activated;

			EoUIRoot.get<ArenaUnitTooltipWindow>().fireEvent(EoUIRoot.EVT_BRIEFING_BOARD_CHANGE);
		}

		/// <summary>
		/// Wires each button to its handler. The hand uses onEnableAction, the aggressor button
		/// goes through an event listener, and the back input is bound to retreat.
		/// </summary>
		protected override void onAwake()
		{
            _repickButton.onAction += _onRepickButtonClick;

			getEventListener(_repickAgressorButton).onClick += (GameObject go) => { arena.RepickAgressor(); };
            _battleButton.onAction += _onBattleButtonClick;
			_retreatButton.onAction += _onRetreatButtonClick;
            _deckBuildingButton.onAction += _onDeckbuildingButtonBlick;
            _etherlordsHandButton.onEnableAction += _onEtherlordsHandButtonClick;

            m_etherlordHandStartPosition = _etherlordsHandButton.transform.localPosition;

			bindInputEvent(InputEvent.ButtonBack, _retreatButton);
		}

		/// <summary>
		/// For bot play, presses the battle button once units have finished loading.
		/// </summary>
		public override void executeBotAction()
		{
			if(!arena.AsyncLoadUnitsCoroutinePlaying)
			{
				_battleButton.onAction();
			}
		}
	}
