/*
 * Drives the metagame HUD window: the mission progress bar, the joker switch, the recycle (block
 * repick) controls, the auto-build button, the quest goal widgets and a delayed finger-tap hint.
 * onWindowShow sets the starting layout and records whether a block can be placed, then fires
 * updateGUIEvent so that onEvent fills the labels. Later refreshes compare the live placement
 * state with that recorded value, and on a change they switch the HUD between its enabled and
 * disabled block modes through the global MG_HUD_BLOCK_ENABLE and MG_HUD_BLOCK_DISABLE events.
 * Each frame, onWindowUpdate polls the collected joker count and plays an animation when it rises.
 * setBlockController must attach a controller before the recycle button works and before
 * onBlockRecycled can place its loot effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ether;
using Audio;
using Extensions;
using JsonFx.Json;
using UnityEngine;
using static Kontagent;

public class MetagamePanel : UIWindow
{
    #region Auto assigned through inspector.

    [SerializeField]
    public UIButton2 _recycleButton;
    [SerializeField]
    public Transform recycleParent;
    [SerializeField]
    private UILabel _recyclePriceLabel;
    [SerializeField]
    private UILabel _recycleCost;
    [SerializeField]
    private GameObject _tileFrameObject;
    [SerializeField]
    private UIForm _tileFrameForm;
    [GameTag(Tag_UIWidget.Metagame_ActiveBlock)]
    [SerializeField]
    private UIWidget _tile;
    [SerializeField]
    public Transform activeBlockPosition;

    [SerializeField]
    private Transform fightForMatterParent;
    [SerializeField]
    private Transform fingerTapHintParent;

    [SerializeField]
    private UILabel _blockPlacePriceLabel;

    [SerializeField]
    private GameObject _missionProgressPanel;
    [SerializeField]
    private UISlicedProgressBar _missionProgressBar;
    [SerializeField]
    private UIProgressBar _missionProgressBarTile;
    [GameTag(Tag_UIWidget.Metagame_ProgressLabel)]
    [SerializeField]
    private UILabel _missionProgressLabel;

    [GameTag(Tag_UIForm.Metagame_Quest)]
    [SerializeField]
    private List<QuestGoalWidget> _questGoalWidgets;

    [SerializeField]
    [GameTag(Tag_UIForm.Metagame_Joker)]
    private UIJokerEffect _jokerSwitch;
    [SerializeField]
    private GameObject _jokerPriceWidget;
    [SerializeField]
    private UILabel _jokerPriceLabel;
    [SerializeField]
    private UILabel _jokerCountLabel;
    [SerializeField]
    private GameObject particlesEffects;
    [SerializeField]
    private Transform[] _jokerPath;

    [SerializeField]
    [GameTag(Tag_UIForm.Metagame_AutoBuild)]
    private UIButton2 _autoBattleButton;
    [SerializeField]
    private GameObject _autoBattleActiveEffect;

    #endregion

    /// <summary>
    /// Collected joker count last seen by onWindowUpdate. onWindowShow resets it, so jokers gained
    /// while the window was hidden do not replay the increment animation.
    /// </summary>
    private int _lastJokerCount;

    private long _currExp;
    private int _currTier;

    private int _showTier;

    private bool _introWasActivated;

    public bool introWasActivated
    {
        get { return _introWasActivated; }
        set { _introWasActivated = value; }
    }

    /// <summary>
    /// Played through PlayUIEventTask when the boss fight is won or lost, which keeps them in
    /// task-queue order.
    /// </summary>
    private static UIForm.Event LOC_COMPLETE_EVENT = UIForm.Event.get("complete");
    private static UIForm.Event LOC_FAILED_EVENT = UIForm.Event.get("failed");
    // При инкременте джокера проигрывается анимация
    private static UIForm.Event MG_HUD_JOKER_INCR_EVENT = UIForm.Event.get("MG_HUD_JOKER_INCR_EVENT");

    /// <summary>
    /// Fired globally when block placement becomes available or unavailable, so this window and
    /// MetagameBottomPanel animate together.
    /// </summary>
    public static UIForm.Event MG_HUD_BLOCK_DISABLE = UIForm.Event.get("MG_HUD_BLOCK_DISABLE");
    public static UIForm.Event MG_HUD_BLOCK_ENABLE = UIForm.Event.get("MG_HUD_BLOCK_ENABLE");

    /// <summary>
    /// First active quest with goals found by _setObjectiveData and handed to QuestProgressWindow
    /// on a goal click. It is only assigned when such a quest is found, so otherwise it keeps its
    /// previous value.
    /// </summary>
    private Ether.QuestInstance _questInstance;

    /// <summary>
    /// Only events registered here reach onEvent.
    /// </summary>
    protected override void onInitEvents()
    {
        registerEvent(LOC_COMPLETE_EVENT);
        registerEvent(LOC_FAILED_EVENT);
        registerEvent(EoUIRoot.EVT_QUEST_COMPLETED_EVENT);
        registerEvent(UIForm.Event.updateGUIEvent);

        registerEvent(EoUIRoot.EVT_BLOCK_REPICK);

        registerEvent(EoUIRoot.EVT_BOSS_EMERGES);

        registerEvent(MG_HUD_BLOCK_DISABLE);
        registerEvent(MG_HUD_BLOCK_ENABLE);

        registerEvent(MG_HUD_JOKER_INCR_EVENT);

        registerEvent(PvPArenaWindow.OPEN);
        registerEvent(PvPArenaWindow.CLOSE);
    }

    #region Block controller

    public MetagameHUDBlockController blockController;
    /// <summary>
    /// Clearing onAction removes every handler on the previous button before the new controller is
    /// attached. The controller is reparented under recycleParent with its position and scale
    /// reset. Its first child UIButton2 becomes the recycle button, so a controller without one
    /// throws on the subscription below. traverseTree then runs over the changed hierarchy.
    /// </summary>
    public void setBlockController(MetagameHUDBlockController controller)
    {
        if (_recycleButton != null)
        {
            _recycleButton.onAction = null;
        }

        blockController = controller;
        controller.transform.parent = recycleParent;
        controller.transform.localPosition = Vector3.zero;
        controller.transform.localScale = Vector3.one;
        _recycleButton = controller.GetComponentInChildren<UIButton2>();
        _recycleButton.onAction += OnRecyclePressed;

        this.traverseTree();
    }
    #endregion

    public int layer
    {
        get
        {
            return EoUIRoot.LAYER_MENUAREA;
        }
    }

    /// <summary>
    /// True only when the stats allow placing and the mission is still running. The result is
    /// compared with _canPlaceBlockCurrentValue to detect mode changes.
    /// </summary>
    private bool _canPlaceBlock
    {
        get { return UserData.Stats.CanPlaceBlock && UserData.IsCurrentMissionInProgress; }
    }

    /// <summary>
    /// Jokers still waiting in LootManager are excluded. For example, Stats.Jokers 5 with 2 not yet
    /// collected gives 3, so the count rises only as the loot lands.
    /// </summary>
    protected int collectedJokers
    {
        get { return UserData.Stats.Jokers - LootManager.JokersNotCollected; }
    }

    public List<Vector3> jokerScreenPath
    {
        get { return getPathScreenPoints(_jokerPath); }
    }

    /// <summary>
    /// A completed mission hides the panel and returns before any division. Otherwise progress
    /// counts up as CurrSize shrinks: CurrSize 30 and maxSize 120 give 1 - 0.25 = 0.75 on both
    /// bars, and the label gets 90 of 120.
    /// </summary>
    private void _setMissionProgress()
    {
        if (UserData.IsCurrentMissionCompleted)
        {
			UIForm.ui_setActiveRec(_missionProgressPanel,false);
            return;
        }

		UIForm.ui_setActiveRec(_missionProgressPanel,true);
        int currSize = UserData.CurrentMissionData.CurrSize;
        int maxSize = UserData.MissionMaxSize;

        float progress = 1f - (float)currSize / (float)maxSize;  
		_missionProgressBar.setValue(progress);
		_missionProgressBarTile.value = progress;
		
        _missionProgressLabel.applyLocalizeDefault(maxSize - currSize, maxSize);
    }

    /// <summary>
    /// Handle of the pending hint coroutine, where null means none is pending. Finishing the
    /// coroutine does not clear it; only HideFingerTapHint and onDisable do, so the update branch
    /// in onEvent won't restart a finished hint.
    /// </summary>
    MyCoroutine m_showFingerTapHintCoroutine;
    /// <summary>
    /// With the feature off, the hint is hidden at once. Otherwise, after the delay, it needs two
    /// frames in a row with none of the listed windows enabled and none of the listed tasks queued.
    /// Any blocked frame resets the count to 2. For example, the frames clear, blocked, clear,
    /// clear show the hint after the fourth check.
    /// </summary>
    IEnumerator ShowFingerTapHint_C(float delay)
    {
        if (!GameCore.isFeatureEnabled(SharedTypes.GameFeature.FingerTapHint))
        {
            fingerTapHintParent.gameObject.SetActive(false);
            yield break;
        }

        yield return new WaitForSeconds(delay);

        // The windows are looked up once, before the loop, and their enabled flags are re-read
        // each frame.
        var rateUsWindow = EoUIRoot.get<RateUsWindow>();
        var shopOfferWindow = EoUIRoot.get<ShopOfferWindow>();
        var goodsUnpackWindow = EoUIRoot.get<GoodsUnpackWindow>();
        var pvpArenaRewardWindow = EoUIRoot.get<PvPArenaRewardWindow>();

        //Need this to wait untill 'hasTaskOfType' taskManager check complete
        int waitFrames = 2;

        while (waitFrames > 0)
        {
            if ((rateUsWindow != null && rateUsWindow.enabled) ||
              (shopOfferWindow != null && shopOfferWindow.enabled) ||
              (goodsUnpackWindow != null && goodsUnpackWindow.enabled) ||
              (pvpArenaRewardWindow != null && pvpArenaRewardWindow.enabled) ||
              GameCore.Session.TaskManager.hasTaskOfType<Logic.ShowWindowTask>(false) ||
              GameCore.Session.TaskManager.hasTaskOfType<Logic.GoodsUnpackTask>(false) ||
              GameCore.Session.TaskManager.hasTaskOfType<Logic.DailyOfferRequestLogicTask>(false) )
            {
                waitFrames = 2;
            }
            else
            {
                waitFrames--;
            }

            yield return null;
        }

        // The feature flag is checked again, because it may have changed during the wait.
        fingerTapHintParent.gameObject.SetActive(GameCore.isFeatureEnabled(SharedTypes.GameFeature.FingerTapHint));
    }

    /// <summary>
    /// Stops any pending hint before hiding it. Callers rely on this before starting a new
    /// coroutine, so that only one hint timer runs.
    /// </summary>
    public void HideFingerTapHint()
    {
        if (m_showFingerTapHintCoroutine != null)
        {
            m_showFingerTapHintCoroutine.stopCoroutine();
            m_showFingerTapHintCoroutine = null;
        }
        fingerTapHintParent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Snapshotting _canPlaceBlock here means the updateGUIEvent fired at the end sees no
    /// transition and does not re-fire the global enable or disable events. This method applies the
    /// matching layout itself instead.
    /// </summary>
    protected override void onWindowShow()
    {
        this.traverseTree();

        _setMissionProgress();
        this._lastJokerCount = collectedJokers;
        _canPlaceBlockCurrentValue = _canPlaceBlock;

        UIForm.ui_setActiveRec(fightForMatterParent, UserData.IsCurrentMissionInProgress);
				
		HideFingerTapHint();

        if (_canPlaceBlockCurrentValue)
        {
			this.activeBlockPosition.gameObject.SetActive(true);
			this.fightForMatterParent.gameObject.SetActive(true);

            playAnimation(MG_HUD_BLOCK_ENABLE, true, true);
            var bottomPanel = EoUIRoot.get<MetagameBottomPanel>();
			// The bottom panel jumps to the last frame instead of animating.
			bottomPanel.sampleAnimation(MG_HUD_BLOCK_ENABLE, SampleMethod.LastFrame, true);

            if (blockController != null)
            {
                Debug.LogError(blockController.transform.localPosition);
                // Places the attached controller at local z = -1 under recycleParent.
                blockController.transform.localPosition = Vector3.back;
            }
        }
        else
        {
            this.activeBlockPosition.gameObject.SetActive(false);
            this.fightForMatterParent.gameObject.SetActive(true);

            // The hint appears only after the configured delay and once blocking windows and tasks
            // are gone.
            m_showFingerTapHintCoroutine = this.StartCoroutineExt(ShowFingerTapHint_C(GameParamStorage.mgEffectsParam.fingerTapHintDelay));

            // The disable animation plays only while building; in other world states the HUD jumps
            // straight to its final frame.
            if (EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.Building)
            {
                sampleAnimation(MG_HUD_BLOCK_DISABLE, SampleMethod.LastFrame, true);
            }
            else
            {
                playAnimation(MG_HUD_BLOCK_DISABLE, true, true);
            }
            var bottomPanel = EoUIRoot.get<MetagameBottomPanel>();
			bottomPanel.sampleAnimation(MG_HUD_BLOCK_DISABLE, SampleMethod.LastFrame, true);
        }
        // World states other than these three leave the recycle controls as they were.
        switch ( EtherWorldCore.worldState )
        {
            case EtherWorldCore.EtherWorldState.Building:
				ShowRecycleButton(GameCore.isFeatureEnabled(SharedTypes.GameFeature.BlockRepick));
				break;
			case EtherWorldCore.EtherWorldState.Boss:
            case EtherWorldCore.EtherWorldState.MGDebriefing:
				ShowRecycleButton(false);
				break;
        }
        
        fireEvent(UIForm.Event.updateGUIEvent);
    }

    /// <summary>
    /// If the corner menu is open when this window hides, it switches to its boss layout.
    /// </summary>
    protected override void onWindowHide()
    {
        var window = EoUIRoot.get<CornerMenuWindow>();
        if (window.isActive())
        {
            window.showForBoss();
        }
    }

    /// <summary>
    /// The button is hidden unless auto-building is enabled and the mission is running. Only A/B
    /// group B shows it, enabled when a block can be placed and no auto-build task is active, and
    /// the active effect follows that flag. The isActive checks change visibility only when it
    /// differs. Groups other than A, B and NONE leave the button untouched.
    /// </summary>
    private void _setCurrentAutoBuildState()
    {
        if (!GameCore.isFeatureEnabled(SharedTypes.GameFeature.MgAutoBuilding) ||
            !UserData.IsCurrentMissionInProgress)
        {
            if (UIForm.ui_isActive(_autoBattleButton))
            {
                UIForm.ui_setActiveRec(_autoBattleButton, false);
            }

            return;
        }

        switch (UserData.CurrentMissionData.ABTestGroup)
        {
            case SharedConsts.ABTestGroup.B:
                if (!UIForm.ui_isActive(_autoBattleButton))
                {
                    UIForm.ui_setActiveRec(_autoBattleButton, true);
                }

                bool enable = _canPlaceBlock && !Logic.MetagameAutoBuildingTask.isActive();

                _autoBattleButton.isEnabled = enable;
                UIForm.ui_setActiveRec(_autoBattleActiveEffect, enable);
                break;
            case SharedConsts.ABTestGroup.A:
            case SharedConsts.ABTestGroup.NONE:
                if (UIForm.ui_isActive(_autoBattleButton))
                {
                    UIForm.ui_setActiveRec(_autoBattleButton, false);
                }
                break;
        }
    }

    #region IEvents
    protected override void onEvent(UIForm.Event evt, params object[] args)
    {
        // Every event is ignored until the game finishes initialising.
        if (!GameCore.GameInitialized)
        {
            return;
        }

        if (evt == EoUIRoot.EVT_AUTO_BUILDING_DONE)
        {
            _setCurrentAutoBuildState();
        }
        else if (evt == EoUIRoot.EVT_BOSS_EMERGES)
        {
            _setCurrentAutoBuildState();
        }
        else if (evt == UIForm.Event.updateGUIEvent)
        {
            _jokerCountLabel.text = collectedJokers.ToString();
            // With no collected jokers, the switch shows its disabled state and the purchase price
            // from the receipt's first non-zero value. Otherwise it shows Active while the block
            // mode is Joker, and Idle when it is not.
            if (collectedJokers == 0)
            {
                _jokerSwitch.CurrState = UIJokerEffect.State.Disabled;
                _jokerPriceWidget.SetActive(true);
                _jokerPriceLabel.text = Ether.EtherWorldEconomicsManager.getReceipt(Ether.EtherWorldEconomicsManager.ItemType.JOKER).getFirstNonZeroValue().ToString();
            }
            else
            {
                if (MetagameLocation.ActiveBlockMode == WorldGrid.ActiveBlockCore.Mode.Joker)
                {
                    _jokerSwitch.CurrState = UIJokerEffect.State.Active;
                }
                else
                {
                    _jokerSwitch.CurrState = UIJokerEffect.State.Idle;
                }

                _jokerPriceWidget.SetActive(false);
            }

            _setMissionProgress();

            // The same gold cost fills both labels. A cost of 50 gives "50" and "-50".
            this._recyclePriceLabel.text = UserData.Stats.BlockRepickCost.get(SharedTypes.UserResource.GOLD).ToString();
            this._recycleCost.text = string.Format("-{0}",UserData.Stats.BlockRepickCost.get(SharedTypes.UserResource.GOLD));

            this._setObjectiveData();
            this._blockPlacePriceLabel.text = UserData.Stats.BlockPlaceCost.get(SharedTypes.UserResource.GOLD).ToString();

            MetagameLocation.UpdateActiveBlockVisibility();

            _setCurrentAutoBuildState();

            // The joker switch is shown while building only if BlockRepick is enabled, and hidden
            // during the boss and debriefing. Other states leave it unchanged.
            switch (EtherWorldCore.worldState)
            {
                case EtherWorldCore.EtherWorldState.Building:
                    UIForm.ui_setActiveRec(_jokerSwitch, GameCore.isFeatureEnabled(SharedTypes.GameFeature.BlockRepick));
                    break;
                case EtherWorldCore.EtherWorldState.Boss:
                case EtherWorldCore.EtherWorldState.MGDebriefing:
                    UIForm.ui_setActiveRec(_jokerSwitch, false);
                    break;
            }

            // The recycle parent, with the block controller and its recycle button, shows as the
            // joker switch does while building, and is hidden in every other state.
            UIForm.ui_setActiveRec(recycleParent, EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Building &&
                GameCore.isFeatureEnabled(SharedTypes.GameFeature.BlockRepick));

            // Acts only on a change of placement availability. Becoming placeable shows the block
            // slot, drops the hint and fires the global enable event. Losing it hides the slot,
            // restarts the hint timer, fires the disable event and plays the fight-for-matter
            // sound. Caching the value afterwards stops the next refresh from repeating this.
            if (_canPlaceBlock != _canPlaceBlockCurrentValue)
            {
                if (_canPlaceBlock)
                {
                    this.activeBlockPosition.gameObject.SetActive(true);

                    HideFingerTapHint();

                    EoUIRoot.fireEvent(MG_HUD_BLOCK_ENABLE);
                }
                else
                {
                    this.activeBlockPosition.gameObject.SetActive(false);

                    HideFingerTapHint();
                    m_showFingerTapHintCoroutine = this.StartCoroutineExt(ShowFingerTapHint_C(GameParamStorage.mgEffectsParam.fingerTapHintDelay));

                    EoUIRoot.fireEvent(MG_HUD_BLOCK_DISABLE);

                    SoundManager.Singleton.PlaySoundOneShot(MgSound.FIGHT_FOR_MATTER);
                }
                _canPlaceBlockCurrentValue = _canPlaceBlock;
            }
            else if (!_canPlaceBlock && m_showFingerTapHintCoroutine == null)
            {
                m_showFingerTapHintCoroutine = this.StartCoroutineExt(ShowFingerTapHint_C(GameParamStorage.mgEffectsParam.fingerTapHintDelay));
            }
        }
        else if (evt == EoUIRoot.EVT_BOSS_DEFEATED)
        {
            GameCore.Session.TaskManager.addTask(new Logic.PlayUIEventTask(this, LOC_COMPLETE_EVENT));
        }
        else if (evt == EoUIRoot.EVT_BOSS_NOT_DEFEATED)
        {
            GameCore.Session.TaskManager.addTask(new Logic.PlayUIEventTask(this, LOC_FAILED_EVENT));
        }
    }
    #endregion

    #region Monobehaviour
    /// <summary>
    /// Wires the quest goal widgets, the auto-build button, the joker switch and the back button.
    /// Widgets cloned later by _setObjectiveData are wired there.
    /// </summary>
    protected override void onAwake()
    {
        foreach (var goalWidget in _questGoalWidgets)
        {
            getEventListener(goalWidget).onClick += _onQuestGoalClick;
        }

        _autoBattleButton.onAction += () =>
        {
            Logic.MetagameAutoBuildingTask.start();

            // Turning off the collider right after starting the task means further taps don't
            // reach the button.
            _autoBattleButton.collider.enabled = false;

            InterfaceLog.OnAutobuildingButton();
        };

        // When jokers are collected, the switch toggles between Normal and Joker mode. Otherwise
        // it tries to buy one. A failed payment opens the ether offer with the price. A successful
        // payment enters Joker mode only if the joker is already counted as collected; if it is
        // still waiting in LootManager, nothing changes here.
        _jokerSwitch.onAction += () =>
        {
            if (collectedJokers > 0)
            {
                MetagameLocation.ActiveBlockMode = MetagameLocation.ActiveBlockMode == WorldGrid.ActiveBlockCore.Mode.Normal ?
                                                            WorldGrid.ActiveBlockCore.Mode.Joker : WorldGrid.ActiveBlockCore.Mode.Normal;

                EoUIRoot.fireUpdateEvent();
            }
            else 
            {
                Ether.EtherWorldEconomicsManager.Receipt buyJokerReceipt = Ether.EtherWorldEconomicsManager.getReceipt(Ether.EtherWorldEconomicsManager.ItemType.JOKER);
                if (!buyJokerReceipt.tryAndPay())
                {
                    MetagameGui.TransitionToEtherOffer((int)buyJokerReceipt.getFirstNonZeroValue());
                }
                else if (collectedJokers > 0)
                {
                    MetagameLocation.ActiveBlockMode = WorldGrid.ActiveBlockCore.Mode.Joker;
                    EoUIRoot.fireUpdateEvent();
                }
            }
        };

        // Back closes an open chat first, then an open corner menu, and only otherwise leaves for
        // the mission map.
        this.bindInputEvent(InputEvent.ButtonBack, () =>
        {
            ChatWindow chatWindow = EoUIRoot.get<ChatWindow>();
            CornerMenuWindow cornerMenu = EoUIRoot.get<CornerMenuWindow>();

            if (chatWindow.isActive() && chatWindow.state == ChatWindow.State.Enabled)
            {
                chatWindow.SimulateCloseClick();
            }
            else if (cornerMenu.isActive() && cornerMenu.isOpen)
            {
                cornerMenu.SimulateExitClick();
            }
            else
            {
                MetagameGui.TransitionToMissionMap();
            }
        });
    }

    /// <summary>
    /// Runs only after DataSync is initialised. A rise in jokers plays the increment animation and
    /// forces a refresh. A drop, such as spending one (3 to 2), just updates the stored count
    /// silently.
    /// </summary>
    protected override void onWindowUpdate()
    {
        if (DataSync.IsInit)
        {
            if (collectedJokers != this._lastJokerCount)
            {
                // Если джокеров прибавилось, играем анимацию
                if (collectedJokers > this._lastJokerCount)
                {
                    playAnimation(MG_HUD_JOKER_INCR_EVENT, true, true);
                    fireEvent(UIForm.Event.updateGUIEvent);
                }

                _lastJokerCount = collectedJokers;
            }
        }
    }

    /// <summary>
    /// Stopping the hint coroutine here keeps it from finishing and showing the hint after the
    /// window is re-enabled.
    /// </summary>
    protected override void onDisable()
    {
        base.onDisable();
        if (m_showFingerTapHintCoroutine != null)
        {
            m_showFingerTapHintCoroutine.stopCoroutine();
            m_showFingerTapHintCoroutine = null;
        }
    }
    #endregion

    #region GameLogic

    private void onBossAppeared(WorldGridSharedTypes.EventBase e)
    {
    }

    #endregion

    #region Handlers
    private void OnPlayerInfocClick(GameObject widget)
    {
    }
    #endregion
    
    /// <summary>
    /// Every goal widget, cloned or original, routes here and opens progress for the quest chosen
    /// by the last _setObjectiveData run.
    /// </summary>
    private void _onQuestGoalClick(GameObject go)
    {
        SoundManager.Singleton.PlaySoundOneShot(MgSound.BUTTON_QUEST);
        EoUIRoot.get<QuestProgressWindow>()._questInstance = _questInstance;
        GameCore.Session.TaskManager.addTask(new Logic.ShowWindowTask(EoUIRoot.get<QuestProgressWindow>()));
    }

    /// <summary>
    /// RecycleActiveBlock returning false shows the fight-to-earn message instead.
    /// </summary>
    private void OnRecyclePressed()
    {
        if (!MetagameLocation.RecycleActiveBlock())
        {
            GameCore.Session.TaskManager.addTask(new Logic.ShowWindowTask(EoUIRoot.get<FightToEarnMessageWindow>()));
        }
    }

    /// <summary>
    /// Does nothing while the window is inactive. The joker switch and the block controller are
    /// shown or hidden together.
    /// </summary>
    public void ShowRecycleButton(bool show)
	{
		if (!isActive()) return;

		if (_jokerSwitch != null)
		{
			UIForm.ui_setActiveRec(_jokerSwitch, show);
		}

		if (blockController != null)
		{
			UIForm.ui_setActiveRec(blockController, show);
		}
	}
	/// <summary>
	/// Placement availability as of the last show or transition, compared against _canPlaceBlock in
	/// onEvent.
	/// </summary>
	private bool _canPlaceBlockCurrentValue;
    public void onBossAppeared()
    {
        // Queues EVT_BOSS_EMERGES on this form, which onEvent answers by refreshing the auto-build
        // button.
        GameCore.Session.TaskManager.addTask(new Logic.PlayUIEventTask(this, EoUIRoot.EVT_BOSS_EMERGES));
    }

    /// <summary>
    /// The loot effect starts at the top centre of the recycle button: bounds centred at (0,0) with
    /// height 40 give local point (0,20). That point goes to world space, then through the UI
    /// camera to screen space. This needs a controller attached by setBlockController.
    /// </summary>
    public void onBlockRecycled()
    {
        Bounds sz = NGUIMath.CalculateRelativeWidgetBounds(_recycleButton.transform);
        Vector2 scrPos = EoUIRoot.uiCamera.WorldToScreenPoint(_recycleButton.transform.TransformPoint(sz.center + Vector3.up * sz.size.y / 2));

        LootManager.Singleton.getLootInstance().add(UserData.Stats.BlockRepickCost).
            setScreenPosition(scrPos).start(false);

        EoUIRoot.fireEvent(EoUIRoot.EVT_BLOCK_REPICK);
    }	

    /// <summary>
    /// Picks the first ACTIVE quest that has goals or a pattern goal, unless the mission is
    /// complete.
    /// </summary>
    private void _setObjectiveData()
    {
        var hasQuests = false;

        if (!UserData.IsCurrentMissionCompleted)
        {
            foreach (QuestInstance q in UserData.CurrentQuests)
            {
                if (q.State != QuestState.ACTIVE) continue;

                if (q.Goals.Count > 0 || q.Data.PatternGoal.enable)
                {
                    _questInstance = q;
                    hasQuests = true;
                    break;
                }
            }
        }

        if (hasQuests)
        {
            var mainGoals = new List<QuestGoal>();

            // Only zone-completion and place-all-blocks goals get widgets; other types are logged
            // and skipped.
            foreach (QuestGoal goal in _questInstance.Goals)
            {
                switch (goal.goalType)
                {
                    case Ether.QuestGoalType.COMPLETE_ZONE:
                    case Ether.QuestGoalType.PLACE_ALL_BLOCKS:
                        mainGoals.Add(goal);
                        break;
                    default:
                        Debug.LogError("Skipping a goal of type " + goal.goalType);
                        break;
                }
            }
            var patternGoal = _questInstance.Data.PatternGoal;

            var total = mainGoals.Count + (patternGoal.enable ? 1 : 0);

            // Clones widget 0 until there are enough slots, so the list must hold at least one
            // widget. For example, 2 main goals plus a pattern goal with 1 widget produces 2
            // clones. The list only grows; spare widgets are hidden below.
            while (_questGoalWidgets.Count < total)
            {
                var copy = Instantiate(_questGoalWidgets[0]) as QuestGoalWidget;

                copy.transform.parent = _questGoalWidgets[0].transform.parent;
                copy.transform.localScale = Vector3.one;

                getEventListener(copy).onClick += _onQuestGoalClick;
                _questGoalWidgets.Add(copy);
            }

            for (int i = 0; i < mainGoals.Count; ++i)
            {
                // Main goal widgets are shown only when the QuestIcon feature is enabled.
                UIForm.ui_setActiveRec(_questGoalWidgets[i], GameCore.isFeatureEnabled(SharedTypes.GameFeature.QuestIcon));

                _questGoalWidgets[i].setContent(mainGoals[i]);
            }

            if (patternGoal.enable)
            {
                // The pattern goal takes the slot directly after the main goals.
                _questGoalWidgets[mainGoals.Count].setContent(patternGoal, _questInstance.PatternCurrSize);
            }

            for (int i = total; i < _questGoalWidgets.Count; ++i)
            {
                UIForm.ui_setActiveRec(_questGoalWidgets[i], false);
            }

            this.applyTables();
        }
        else
        {
            foreach (var goalWidget in _questGoalWidgets)
            {
                UIForm.ui_setActiveRec(goalWidget, false);
            }
        }
    }
}
