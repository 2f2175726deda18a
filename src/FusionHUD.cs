/*
 * Drives the fusion screen's HUD, where a base unit is fed other units to gain experience. When
 * the window shows, it waits for the scene to finish loading and then builds its preview. That
 * preview is a stats tooltip for the base unit, one cloned experience label per feeder,
 * add-creature markers on empty cells, and the price. Clicking fuse may first offer an excellent
 * fusion, paid in friend points, through a dialog. Every path then reaches _FusionInit, which
 * applies the experience, removes the feeders, saves, starts the scene effect and dispatches
 * events. The current selection is always read from the scene controller's singleton.
 */
using System;
using System.Collections.Generic;
using Ether.Events;
using Veltelix.Common;
using UnityEngine;
using Object = UnityEngine.Object;

public class FusionHUD : UIWindow
{
    public enum MessageType
    {
        Message,
        Dialog
    }

    public enum Messages
    {
        /// <summary>
        /// MinValue aliases the first message, and MaxValue takes 7, one past the last, so valid
        /// messages lie in the range [MinValue, MaxValue).
        /// </summary>
        MinValue = 1,
        MsgNotEnoughResources = MinValue,
        MsgMinDeckSize = 2,
        MsgFeederInArmy = 3,
        MsgFeederGreaterLevel = 4,
        MsgLostExp = 5,
        MsgLevelCap = 6,
        MaxValue,
    }

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof (FusionHUD), false);

    private static readonly string LOC_KEY_IN_ARMY_MESSAGE = "FwFeedersInArmyMsg";
    private static readonly string LOC_KEY_GREATER_LEVEL_MESSAGE = "FwFeedersGreaterLevelMsg";
    private static readonly string LOC_KEY_LOST_EXP_MESSAGE = "FwLostExpMsg";
    private static readonly string LOC_KEY_LEVEL_CAP = "FusionWindow_WillReachCap";

    private static readonly int LOC_IDX_ADD_BASE = 0;
    private static readonly int LOC_IDX_ADD_FEEDERS = 1;

    private static UIForm.Event EVT_PREDICTION_APPEAR = UIForm.Event.get("fusion_hud_prediction_appear");
    private static UIForm.Event EVT_PREDICTION_DISAPPEAR = UIForm.Event.get("fusion_hud_prediction_disappear");

    public static UIForm.Event EVT_FUSION_FUSE_CLICKED
        = UIForm.Event.get("fusion_hud_fuse_clicked");

    public static UIForm.Event EVT_FUSION_SHOP_CLICKED
        = UIForm.Event.get("fusion_shop_button_clicked");

    public static UIForm.Event EVT_FUSION_ADD_CREATURE_CLICKED
        = UIForm.Event.get("fusion_hud_back_to_creature_select_clicked");

    [SerializeField]
    private UIButton _backToSelectFeeders;

    [SerializeField]
    private UIButton _fuseButton;

    [SerializeField]
    private UIButton _shopButton;

    [SerializeField]
    private GameObject _priceReminder;

    [SerializeField]
    private UILabel _cost;

    /// <summary>
    /// Only the first entry is used, as a template that is cloned once per feeder and kept hidden.
    /// </summary>
    [SerializeField]
    private List<UnitWidget> _feederTooltips;

    [SerializeField]
    private FusionPredictionTooltip _baseTooltip;

    [SerializeField]
    private List<GameObject> _addCreatureObjects;

    [SerializeField]
    private UIBounds _tooltipBounds;

    [SerializeField]
    private GameObject m_prediction;

    /// <summary>
    /// Holds the last completed fusion so that onShowResults can pass it to the result window.
    /// </summary>
    private FusionResult _fusionResult;

    /// <summary>
    /// Owns the cloned feeder labels. They are destroyed and cleared on each refresh, on fuse and
    /// on hide, so clones never pile up.
    /// </summary>
    private List<UnitWidget> m_tooltips = new List<UnitWidget>();

    private FusionSceneController _scene
    {
        get { return FusionSceneController.instance; }
    }

    private UnitProcessor.FusionSelection _selection
    {
        get { return _scene.selection; }
    }

    private float _expDeltaExcellent;
    private float _expDelta;

    public void disablePrediction()
    {
        ui_setActiveRec(m_prediction, false);
    }

    protected override void onInitEvents()
    {
        registerEvent(EVT_PREDICTION_APPEAR);
        registerEvent(EVT_PREDICTION_DISAPPEAR);
        registerEvent(EVT_FUSION_FUSE_CLICKED);
        registerEvent(EVT_FUSION_ADD_CREATURE_CLICKED);
        registerEvent(EVT_FUSION_SHOP_CLICKED);
    }


    /// <summary>
    /// Rebuilds the whole preview from the current selection. A max-level or missing base unit gets
    /// no base tooltip. In that case no preview is computed and the cost label is left unchanged.
    /// </summary>
    private void _updateUIState()
    {
        var baseUnit = _selection.baseUnit;
        var addUnits = _selection.addUnits;

        _tooltipBounds.GetComponent<UIStretch>().Update();
        UnitProcessor.EnhanceResult fusionPreview = null;

        if (baseUnit != null && !baseUnit.IsMaxLevel)
        {
            ui_setActiveRec(_baseTooltip, true);

            // The predicted unit is a clone, so adding the previewed experience leaves the real
            // base unit untouched.
            fusionPreview = UnitProcessor.GetEnhanceOutput(baseUnit, addUnits);
            int deltaExp = fusionPreview.exp;
            UnitInstance predictedBaseUnit = baseUnit.Clone();
            predictedBaseUnit.AddExperience(deltaExp);

            _baseTooltip.setContent(baseUnit, predictedBaseUnit);
        }
        else
        {
            ui_setActiveRec(_baseTooltip, false);
        }


        foreach (var widget in m_tooltips)
        {
            Destroy(widget.gameObject);
        }

        m_tooltips.Clear();

        UnitInstance dummyUnit = (baseUnit == null ? null : baseUnit.Clone());

        for (int i = 0; i < _selection.addUnits.Count; ++i)
        {
            // Each feeder is measured on its own against a fresh clone of the base. baseExp gives
            // the normal gain, and the percentage is taken relative to the unmodified base.
            UnitInstance defaultPredictionUnit = dummyUnit.Clone();
            UnitInstance excellentPredictionUnit = dummyUnit.Clone();
            defaultPredictionUnit.AddExperience(fusionPreview.getByCollectionId(_selection.addUnits[i].CollectionId).baseExp);
            excellentPredictionUnit.AddExperience(fusionPreview.getByCollectionId(_selection.addUnits[i].CollectionId).exp);

            int delta = UnitProcessor.GetExpDifferenceInPercents(dummyUnit, defaultPredictionUnit);
            int deltaExcellent = UnitProcessor.GetExpDifferenceInPercents(defaultPredictionUnit, excellentPredictionUnit);

            var inst = Instantiate(_feederTooltips[0]) as UnitWidget;

            var scale = inst.transform.localScale;
            // Reparenting through transform.parent keeps world scale, which changes localScale.
            // Restoring the saved localScale keeps the clone the same size as the template.
            inst.transform.parent = _feederTooltips[0].transform.parent;
            inst.transform.localScale = scale;

            // Scales the percentage by the feeder's bonus coefficient and truncates it. For
            // example, a delta of 40 with a coefficient of 1.5 gives 60.
            var confirmedDelta = (int)((delta)*fusionPreview.getByCollectionId(_selection.addUnits[i].CollectionId).bonusCoeff);

            inst.setFusionExp(confirmedDelta);
            Vector3 posInScreen = _scene.getScreenPositionByCollectionId(_selection.addUnits[i].CollectionId);
            // Scaling by right+up zeroes the z component, so the screen point is converted at zero
            // depth.
            Vector3 newPos = EoUIRoot.uiCamera.ScreenToWorldPoint(Vector3.Scale(posInScreen, Vector3.right + Vector3.up));
            inst.transform.position = newPos;
            inst.gameObject.SetActive(true);
            m_tooltips.Add(inst);

            _feederTooltips[0].gameObject.SetActive(false);
        }

        for (int i = 0; i < _addCreatureObjects.Count; i++)
        {
            // Cells are indexed from the base cell. A marker shows only when a base unit is chosen
            // and its cell is still empty.
            int cellId = FusionSceneController.CELL_ID_BASE_UNIT + i;
            bool nextToEnabled = _scene.isCellOccupied(cellId) || _selection.baseUnit == null;

            _setAddUnitObject(_addCreatureObjects[i], !nextToEnabled, cellId);
        }

        if (fusionPreview != null)
        {
            _cost.text = fusionPreview.price.ToString();
            // The reminder appears only when the previewed price is exactly zero.
            ui_setActiveRec(_priceReminder, fusionPreview.price == 0);
        }
    }

    private void _setAddUnitObject(GameObject go, bool enabled, int cellId)
    {
        if (!enabled)
        {
            ui_setActiveRec(go, false);
        }
        else
        {
            ui_setActiveRec(go, true);
            Vector3 posInScreen = _scene.getScreenPositionByCellId(cellId);
            Vector3 newPos = EoUIRoot.uiCamera.ScreenToWorldPoint(Vector3.Scale(posInScreen, Vector3.right + Vector3.up));
            go.transform.position = newPos;
            // The position is set from the scene first, then clamped so the widget tree stays
            // inside the tooltip bounds, ignoring z.
            go.transform.position = Common.UiHelper.clampWidgetTreePos(go.transform, _tooltipBounds.bounds,
                Common.UiHelper.ClampOptions.IgnoreZ);
        }
    }

    public void _onFuseClick(GameObject go)
    {
        // Ignores clicks until the scene has loaded every unit.
        if (!_scene.isAllLoaded)
        {
            return;
        }

        foreach (var widget in m_tooltips)
        {
            Destroy(widget.gameObject);
        }

        m_tooltips.Clear();
        fireEvent(EVT_FUSION_FUSE_CLICKED);

        UnitProcessor.EnhanceResult fusionPreview = UnitProcessor.GetEnhanceOutput(_selection.baseUnit, _selection.addUnits);
        UnitInstance baseUnitAfter = _selection.baseUnit.Clone();

        baseUnitAfter.AddExperience(fusionPreview.exp);

        SharedTypes.WeightedRandomizer<bool> randomizer = new SharedTypes.WeightedRandomizer<bool>();
        // The chance comes from a curve over the gap between the level after a normal fusion and
        // the reference level of the highest unlocked main mission.
        float chance = GameParamStorage.unitFusionParam.fusionExcellentChanceByDelta.
            evaluate(baseUnitAfter.Level - GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId).excellentFusionRefLevel);
        float rest = 1.0f - chance;

        // Weights sum to 1. For example, a chance of 0.3 gives true with weight 0.3 and false with
        // weight 0.7.
        randomizer.Set(true, chance, String.Empty);
        randomizer.Set(false, rest, String.Empty);

        bool isNextExcellent = randomizer.Next();

        // A winning roll is cancelled if the player cannot afford the excellent cost at the
        // post-fusion level.
        isNextExcellent &= UserData.Stats.FriendPoints >= UnitProcessor.GetExcellentFusionCost(baseUnitAfter.Level);

        // Because && binds tighter than ||, alwaysExcellent alone forces the offer, bypassing both
        // the roll and the feature check.
        if (UserData.alwaysExcellent
            || isNextExcellent && GameCore.isFeatureEnabled(SharedTypes.GameFeature.ExcellentFusion))
        {
            _ExcellentFusionInit();
        }
        else
        {
            _FusionInit();
        }
    }

    /// <summary>
    /// Performs the fusion itself. It writes the experience into the collection by CollectionId,
    /// reports the fusion, removes every feeder, then hands the result to _onFusionComplete.
    /// </summary>
    void _FusionInit(bool isExcellentOffer = false, int excellentExp = 0)
    {
        List<UnitInstance> selectedUnits = _selection.addUnits;
        UnitProcessor.EnhanceResult fusionPreview = UnitProcessor.GetEnhanceOutput(_selection.baseUnit, selectedUnits);
        UnitInstance unitBefore = _selection.baseUnit;
        UnitInstance unitAfter = _selection.baseUnit.Clone();

        // bonusExp is assigned before exp is read and applied, so the experience added below and
        // recorded in LevelDelta is taken after the bonus is set.
        fusionPreview.bonusExp = excellentExp;
        unitAfter.AddExperience(fusionPreview.exp);
        FusionResult fusionResult = new FusionResult();
        fusionResult.UnitBefore = unitBefore;
        fusionResult.UnitAfter = unitAfter;
        // LevelDelta stores gained experience, not a level count.
        fusionResult.LevelDelta = fusionPreview.exp;
        fusionResult.ExcellentExp = excellentExp;

        UserData.UnitCollection.AddExperience(unitBefore.CollectionId, fusionPreview.exp);

        // The reported coin cost is zero unless excellent experience was granted.
        int excellentCoin = excellentExp <= 0 ? 0 : UnitProcessor.GetExcellentFusionCost(unitAfter.Level);
        Kontagent.FusionLog.OnCreatureFused(fusionPreview, isExcellentOffer, excellentCoin);


        foreach (var addUnit in selectedUnits)
        {
            UserData.UnitCollection.Remove(addUnit.CollectionId);
        }

        _onFusionComplete(fusionResult);
    }

    /// <summary>
    /// Shows the excellent-fusion dialog over a screen stripped down to the resources panel.
    /// Accepting, cancelling and failing the balance check all end in _FusionInit, so the fusion
    /// always happens. Only the bonus differs.
    /// </summary>
    void _ExcellentFusionInit()
    {
        var fusionPreview = UnitProcessor.GetEnhanceOutput(_selection.baseUnit, _selection.addUnits);
        var unitAfterNormalFusion = _selection.baseUnit.Clone();
        unitAfterNormalFusion.AddExperience(fusionPreview.exp);


        System.Action fusionConfirmedCallback = () =>
        {

            // The balance is checked again at confirm time, since the points may have changed
            // while the dialog was open.
            if (UserData.Stats.FriendPoints < UnitProcessor.GetExcellentFusionCost(unitAfterNormalFusion.Level))
            {
                EoUIRoot.get<ExcellentFusionDialog>().hide();

                // After the shortage message is dismissed, a normal fusion runs, flagged as having
                // had an excellent offer.
                EtherGUI.LogicTasksWrap.queueInfoMessageTask(
                    TextStorage.ParseAndFormat("excellent_fusion_not_enough_resource"),
                    String.Empty,
                    TextStorage.ParseAndFormat("MsgNotEnoughHonorPointsTitle"),
                    () => _FusionInit(isExcellentOffer: true)
                );
            }
            else
            {
                // Points are deducted before the fusion so that the bonus experience is paid for
                // before it is applied.
                UserData.Stats.DecrResource(SharedTypes.UserResource.FRIENDS_POINTS,
                        UnitProcessor.GetExcellentFusionCost(unitAfterNormalFusion.Level));

                _FusionInit(true, UnitProcessor.GetExcellentFusionExp(unitAfterNormalFusion.Level));

                GameCore.Session.globalEventSystem.dispatch(new UnitExcellentFusionEventData(
                    _selection.baseUnit));
            }
        };

        System.Action cancelCallback = () =>
        {
            _FusionInit(isExcellentOffer: true);
        };

        EoUIRoot.hideAllWindowsBut(new UIWindow[] { EoUIRoot.get<ResourcesPanel>() });

        var window = EoUIRoot.get<ExcellentFusionDialog>();
        window.SetContent(
            UnitProcessor.GetExcellentFusionCost(unitAfterNormalFusion.Level),
            fusionConfirmedCallback,
            cancelCallback,
            UnitProcessor.GetEnhanceOutput(_selection.baseUnit, _selection.addUnits).exp,
            UnitProcessor.GetExcellentFusionExp(unitAfterNormalFusion.Level));

        window.show();
    }

    /// <summary>
    /// Opens the unit table for the first donor cell once a base unit exists, and otherwise for the
    /// base cell.
    /// </summary>
    private void _onAddUnitClick(GameObject go)
    {
        fireEvent(EVT_FUSION_ADD_CREATURE_CLICKED);

        var selection = _scene.selection;
        if (selection.baseUnit != null)
        {
            onCellClicked(FusionSceneController.CELL_ID_FIRST_DONOR_UNIT, true);
        }
        else
        {
            onCellClicked(FusionSceneController.CELL_ID_BASE_UNIT, true);
        }
    }

    private void _onShopClick(GameObject go)
    {
        fireEvent(EVT_FUSION_SHOP_CLICKED);
        MetagameGui.TransitionToStore();
    }

    public void onCellClicked(int cellId, bool animated)
    {
        // The bottom panel state changes even if the click is then ignored.
        EoUIRoot.get<FusionRoundBottomPanel>().ChangeState();

        // Ignores clicks while the window is inactive. It also ignores clicks on an empty,
        // non-base cell when no base unit is chosen.
        if (windowState != WindowState.Active ||
            !_scene.isCellOccupied(cellId) &&
            cellId != FusionSceneController.CELL_ID_BASE_UNIT &&
            _selection.baseUnit == null)
        {
            return;
        }

        ShowUnitTable();
    }


    /// <summary>
    /// Hands control to the unit table and hides this HUD. Cancelling re-runs _updateUIState.
    /// </summary>
    public void ShowUnitTable()
    {
        var unitTableWindow = EoUIRoot.get<UnitTableWindowDefault>();
        unitTableWindow.onApplySelectionCb = logic =>
        {
            if (_scene.applySelection(logic.selection as UnitProcessor.FusionSelection))
            {
            }
        };

        unitTableWindow.onCancel = () => _updateUIState();
        hide();

        // Chooses the base-unit logic until a base is selected, and the add-unit logic after that.
        unitTableWindow.show(this._selection.baseUnit == null
            ? unitTableWindow.getFusionBaseUnitLogic(_scene.selection)
            : unitTableWindow.getFusionAddUnitLogic(_scene.selection));
    }

    /// <summary>
    /// Fades out whichever fusion sound is playing over that sound's fade duration, then stops it.
    /// Any other clip is left alone.
    /// </summary>
    public void OnFusionSkip()
    {
        if(audio && audio.isPlaying)
        {
            var fusionEffect = GameConst.GetSound(MgSound.FUSION_EFFECT);
            var fusionEffectExc = GameConst.GetSound(MgSound.FUSION_EFFECT_EXCELLENT);

            if(fusionEffect != null &&
                audio.clip == fusionEffect.AudioClip)
            {
                TgTween.ValueTo(audio,
                    "volume", 0.0f,
                    fusionEffect.FadeOutDuration,
                    delay: 0.0f,
                    onComplete: () =>
                    {
                        if(audio) audio.Stop();
                    });
            }
            else if(fusionEffectExc != null &&
                audio.clip == fusionEffectExc.AudioClip)
            {
                TgTween.ValueTo(audio,
                    "volume", 0.0f,
                    fusionEffectExc.FadeOutDuration,
                    delay: 0.0f,
                    onComplete: () =>
                    {
                        if(audio) audio.Stop();
                    });
            }
        }
    }

    private void _onFusionComplete(FusionResult fusionResult)
    {
        // The result is stored before the effect starts, so onShowResults can read it later.
        _fusionResult = fusionResult;

        if (DataSync.IsInit)
        {
            DataSync.LocalSaveAll();
        }

        // The effect callback plays the excellent or the normal fusion sound, matching the result.
        System.Action effectCallback = () =>
        {
            if (audio)
            {
                Audio.Sound fusionEffect = fusionResult.ExcellentFusion ? GameConst.GetSound(MgSound.FUSION_EFFECT_EXCELLENT) : GameConst.GetSound(MgSound.FUSION_EFFECT);
                if (fusionEffect != null)
                {
                    audio.clip = fusionEffect.AudioClip;
                    audio.volume = fusionEffect.Volume;
                    audio.Play();
                }
            }
        };

        _scene.startEffect(fusionResult, effectCallback);
        int levelDelta = (_fusionResult.UnitAfter.Level - _fusionResult.UnitBefore.Level);
        GameCore.Session.globalEventSystem.dispatch(new UnitFusedEventData(
            _fusionResult.LevelDelta, 0, fusionResult.UnitAfter, fusionResult.ExcellentFusion));

        // The army is announced as updated only when the unit actually gained a level and sits in
        // the deck.
        if(levelDelta > 0 &&
            UserData.UnitCollection.IsInDeck(_fusionResult.UnitAfter.CollectionId))
        {
                GameCore.Session.globalEventSystem.dispatch(new ArmyUpdatedEventData());
        }
    }

    private void _onExcellentFusionComplete(FusionResult fusionResult)
    {
    }

    public void onShowResults()
    {
        EoUIRoot.get<FusionEnhanceResultWindow>().show(_fusionResult);
        applyAligners();
        applyTables();
    }


    /// <summary>
    /// Installs the scene callbacks, hides the templates and markers, and defers building the
    /// preview until loading finishes.
    /// </summary>
    protected override void onWindowShow()
    {
        _scene.onUnitRemovedCb = (cellId, collectionId) => _updateUIState();
        _scene.onCellClickedCb = id => onCellClicked(id, false);

        foreach (UnitWidget widget in _feederTooltips)
        {
            widget.gameObject.SetActive(false);
        }

        foreach (GameObject go in _addCreatureObjects)
        {
            ui_setActiveRec(go, false);
        }

        
        StartCoroutine(WaitUntilAllUnitsLoaded());
    }

    /// <summary>
    /// Polls once per frame until the scene reports all units loaded, then builds the UI and
    /// re-lays it out.
    /// </summary>
    System.Collections.IEnumerator WaitUntilAllUnitsLoaded()
    {
        while (!_scene.isAllLoaded)
        {
            yield return null;
        }
        _scene.isAllLoaded = true;
        _updateUIState();
        applyTables();
        applyAligners();
    }

    protected override void onWindowHidden()
    {
        foreach (var widget in m_tooltips)
        {
            Destroy(widget.gameObject);
        }

        m_tooltips.Clear();
    }

    protected override void onAwake()
    {
        getEventListener(_fuseButton).onClick += _onFuseClick;
        getEventListener(_backToSelectFeeders).onClick += _onAddUnitClick;
        getEventListener(_shopButton).onClick += _onShopClick;
        // Adds an AudioSource when none exists, because the fusion sounds play through audio.
        if (!audio) gameObject.AddComponent<AudioSource>();

        // The back input mirrors the back-to-select button, firing only while that button exists
        // and is enabled.
        bindInputEvent(UIWindow.InputEvent.ButtonBack, () =>
        {
            if (_backToSelectFeeders != null && _backToSelectFeeders.isEnabled)
            {
                getEventListener(_backToSelectFeeders).onClick(gameObject);
            }
        });
    }
}
