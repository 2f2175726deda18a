/*
 * Presents a passive ability in one of three modes and lets the player apply or sell it. For a
 * newly received ability (PreviewWithoutUnit), onWindowShow starts timed coroutines that fade the
 * window in, move the world sphere toward the ability icon and reveal the ability. The same
 * coroutines hide the world, move the sphere to another layer, lock the buttons for a while and
 * show a celebration text. The no-animation mode jumps straight to the final state, and
 * PreviewWithUnit compares a unit's current ability with its new one. The buttons call onApply and
 * onSell, which the caller assigns as showWithoutUnit does; playAbilityTransition shrinks the
 * skill panel toward a point, and onWindowHidden restores it.
 */
using System;
using System.Collections;
using Common.Logger;
using Veltelix.BattleLogic;
using Veltelix.Common;
using Ether.Events;
using UnityEngine;
using Common;
using Logger = Common.Logger.Logger;

public class PassiveAbilityChangeWindow : UIWindow {

    [SerializeField] 
    private UITexture _abilityIcon;

    [SerializeField]
    private UISprite _abilityIconCorrupted;
    
    [SerializeField] 
    private UILabel _abilityName;
    
    [SerializeField]
    private UILabelHyperLinker _abilityDesc;



    [SerializeField] 
    private GameObject _currentAbilityPanel;

    [SerializeField]
    private UITexture _currentAbilityIcon;
    
    [SerializeField]
    private UISprite _currentAbilityIconCorrupted;
    
    [SerializeField]
    private UILabel _currentAbilityName;
    
    [SerializeField]
    private UILabelHyperLinker _currentAbilityDesc;
    
    [SerializeField]
    [GameTag(Tag_UIForm.PassiveAbility_Apply)]
    private UIButton2 _applyButton;
    
    [SerializeField] 
    private UIButton2 _cancelButton;

    [SerializeField]
    [GameTag(Tag_UIForm.PassiveAbility_Sell)]
    private UIButton2 _sellButton;

    [SerializeField]
    private UILabel _sellPriceLabel;
    
    [SerializeField]
    private GameObject _newIcon;

    [SerializeField]
    private GameObject _skillParentObject;

    [SerializeField]
    private GameObject _skillObject;

    /// <summary>
    /// Selects which branch onWindowShow runs and what the back button does, so it is set before
    /// show.
    /// </summary>
    public Mode mode;

    /// <summary>
    /// Read only in PreviewWithUnit, where its current metagame ability fills the current-ability
    /// panel.
    /// </summary>
    public UnitInstance beforeUnit;
    
    /// <summary>
    /// Read only in PreviewWithUnit; its metagame ability is the one offered, and the window logs
    /// an error and stops filling when there is none.
    /// </summary>
    public UnitInstance afterUnit;

    public PassiveAbility passiveAbility;

    [SerializeField] 
    private float _skillTransitionDelay = 0.2f;

    [SerializeField] 
    private float _skillTransitionDuration = 0.5f;

    [SerializeField]
    public float skillTransitionDelayAfter = 1.5f;

    /// <summary>
    /// Invoked by the apply button without a null check, so the caller assigns it before showing.
    /// </summary>
    public Action onApply;
    
    public Action onSell;

    public enum Mode {
        PreviewWithoutUnit,
        PreviewWithoutUnitNoAnimation,
        PreviewWithUnit
    }

    /// <summary>
    /// Set to false while _enableButtonsCoroutine waits, which makes apply, sell and cancel ignore
    /// presses during the intro.
    /// </summary>
    private bool _handleButtons = true;

    /// <summary>
    /// The skill panel's local position and scale, captured in onAwake and restored in
    /// onWindowHidden after playAbilityTransition has moved and shrunk the panel.
    /// </summary>
    private Vector3 _skillParentObjectPosition = Vector3.zero;
    private Vector3 _skillParentObjectScale = Vector3.zero;

    private static readonly UIForm.Event EVT_PLAY_ABILITY = UIForm.Event.get("EVT_PLAY_ABILITY");

    public static readonly UIForm.Event EVT_PLAY_ABILITY_TRANSITION = UIForm.Event.get("EVT_PLAY_ABILITY_TRANSITION");

    protected static readonly Logger log = Logger.get(typeof(PassiveAbilityChangeWindow));

    /// <summary>
    /// Fills the current-ability panel from beforeUnit, or hides the panel when the unit has no
    /// metagame ability. Condition tags in the description become links that open
    /// UnitConditionTooltip for the clicked condition, and a broken ability also shows its
    /// corrupted overlay sprite.
    /// </summary>
    private void _setCurrentAbility() {
        if (!beforeUnit.HasMetagameAbility) {
            UIForm.ui_setActiveRec(_currentAbilityPanel, false);
            return;
        }
		
        UIForm.ui_setActiveRec(_currentAbilityPanel, true);
		var ability = beforeUnit.MetagameAbility;
        _currentAbilityIcon.textureName = ability.Icon;
        _currentAbilityName.text = ability.Name;
        _currentAbilityDesc.label.text = UnitConditionText.SetConditionTags(_currentAbilityDesc, PassiveAbilityDataLocale.GetColoredDesc(ability, true), condition => { 
			EoUIRoot.get<UnitConditionTooltip>().SetContent(condition, ability);
			EoUIRoot.get<UnitConditionTooltip>().show(UIWindow.WindowMode.Animated);
		});
        if (ability.Broken) {
            UIForm.ui_setActiveRec(_currentAbilityIconCorrupted, true);
            _currentAbilityIconCorrupted.spriteName = ability.IconCorrupted;
        } else {
            UIForm.ui_setActiveRec(_currentAbilityIconCorrupted, false);
        }
    }

    /// <summary>
    /// Fills the offered ability in the same way as _setCurrentAbility, but passes false to
    /// GetColoredDesc. It also makes the icon visible again, because _showAbilityCoroutine hides it
    /// until the reveal.
    /// </summary>
    private void _setAbility(PassiveAbility ability) {
        UIForm.ui_setActiveRec(_abilityIcon, true);
        _abilityIcon.textureName = ability.Icon;
        _abilityName.text = ability.Name;
        _abilityDesc.label.text = UnitConditionText.SetConditionTags(_abilityDesc, PassiveAbilityDataLocale.GetColoredDesc(ability, false), condition => {
            EoUIRoot.get<UnitConditionTooltip>().SetContent(condition, ability);
            EoUIRoot.get<UnitConditionTooltip>().show(UIWindow.WindowMode.Animated);
        });
        if (ability.Broken) {
            UIForm.ui_setActiveRec(_abilityIconCorrupted, true);
            _abilityIconCorrupted.spriteName = ability.IconCorrupted;
        } else {
            UIForm.ui_setActiveRec(_abilityIconCorrupted, false);
        }
    }

    private void _onCancelButtonClick() {
        if (_handleButtons) {
            hide();
        }
    }

    private void _onApplyButtonClick() {
        if (_handleButtons) {
            onApply();
        }
    }

    private void _onSellButtonClick() {
        if (_handleButtons) {
            onSell();
        }
    }

    /// <summary>
    /// Matches the bubble camera's field of view to the main camera and sets its depth to 3. After
    /// the configured delay it moves the sphere to LootManager.SECOND_LAYER through
    /// setLayerRecursively.
    /// </summary>
    private IEnumerator _changeLayerCoroutine() {
        MetagameGui.MainCamera.UnitBubbleCamera.fieldOfView = MetagameGui.MainCamera.camera.fieldOfView;
        MetagameGui.MainCamera.UnitBubbleCamera.depth = 3;

        yield return new WaitForSeconds(GameParamStorage.mgEffectsParam.mgAbilityWindowChangeLayerDelay);

        EtherWorldCore.getSphereObj().gameObject.setLayerRecursively(LootManager.SECOND_LAYER);
    }

    private IEnumerator _hideWorldCoroutine() {
        yield return new WaitForSeconds(GameParamStorage.mgEffectsParam.mgAbilityWindowHideWorldDelay);

        // Island and ground parents are deactivated directly, while the buildings parent is
        // checked for null first.
        MetagameLocation.GetParentOfIsland().SetActive(false);
        MetagameLocation.GetParentOfGround().SetActive(false);
        if (MetagameLocation.GetParentOfBuildings() != null) {
            MetagameLocation.GetParentOfBuildings().SetActive(false);
        }
    }

    private IEnumerator _playTransitionCoroutine() {
        // Calls parentObject on the sphere with the island, ground and buildings parents before
        // the transition plays.
        EtherWorldCore.getSphereObj().parentObject(MetagameLocation.GetParentOfIsland());
        EtherWorldCore.getSphereObj().parentObject(MetagameLocation.GetParentOfGround());
        EtherWorldCore.getSphereObj().parentObject(MetagameLocation.GetParentOfBuildings());

        // A custom tween with no values is used only as a timer, so the new-skill sound plays
        // after the alpha delay.
        TgTween.Custom(TgTween.GetRandomId(), GameParamStorage.mgEffectsParam.mgAbilityWindowAlphaDelay, 0f, false, null, null, null, () => {
            Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.PASSIVE_SKILL_NEW);
        });
        yield return new WaitForSeconds(GameParamStorage.mgEffectsParam.mgAbilityWindowTransitionDelay);
        EtherWorldCore.getSphereObj().playTransition();

        // Finds where the ability icon appears from the bubble camera's view. The icon's UI
        // position becomes a screen point, then a ray from the bubble camera, which is intersected
        // with a plane through the sphere that faces along the second camera's forward. If the ray
        // misses the plane, Raycast returns false and the sphere is not moved.
        var bubblePlane = new Plane(MetagameGui.MainCamera.SecondCamera.transform.forward, EtherWorldCore.getSphereObj().transform.position);
        var screenPos = EoUIRoot.uiCamera.WorldToScreenPoint(_abilityIcon.transform.position);
        var bubbleRay = MetagameGui.MainCamera.UnitBubbleCamera.ScreenPointToRay(screenPos);
        float boiler;
        if (bubblePlane.Raycast(bubbleRay, out boiler)) {
            TgTween.MoveTo(EtherWorldCore.getSphereObj().transform, bubbleRay.GetPoint(boiler), GameParamStorage.mgEffectsParam.mgAbilityWindowTransitionDuration,
                0f, false, Space.World, GameParamStorage.mgEffectsParam.mgAbilityWindowTransitionCurve, null, null);
        }
    }

    private IEnumerator _enableButtonsCoroutine() {
        _handleButtons = false;
        yield return new WaitForSeconds(GameParamStorage.mgEffectsParam.mgAbilityWindowShowButtonsDelay);
        _handleButtons = true;
    }

    /// <summary>
    /// The icon and its corrupted overlay are hidden first, so the ability appears only after the
    /// delay; then the ability is filled and EVT_PLAY_ABILITY is played.
    /// </summary>
    private IEnumerator _showAbilityCoroutine() {
        UIForm.ui_setActiveRec(_abilityIcon, false);
        UIForm.ui_setActiveRec(_abilityIconCorrupted, false);
        yield return new WaitForSeconds(GameParamStorage.mgEffectsParam.mgAbilityWindowShowAbilityDelay);
        _setAbility(UserData.GetCurrentDebriefingData().ability);
        traverseTree();
        playAnimation(EVT_PLAY_ABILITY, true);
    }

    /// <summary>
    /// Jumps the show animation to its last frame and drives the window alpha instead. Alpha starts
    /// at the curve's value at 0 and tweens to 1 after the alpha delay, and the show sound is timed
    /// to the same delay.
    /// </summary>
    private IEnumerator _showWindowCoroutine() {
        sampleAnimation(UIForm.Event.showEvent, UIForm.SampleMethod.LastFrame, true);
        alpha = GameParamStorage.mgEffectsParam.mgAbilityWindowAlphaCurve.Evaluate(0);
        TgTween.ValueTo(this, "alpha", 1, GameParamStorage.mgEffectsParam.mgAbilityWindowAlphaDuration, GameParamStorage.mgEffectsParam.mgAbilityWindowAlphaDelay,
            false, GameParamStorage.mgEffectsParam.mgAbilityWindowAlphaCurve);

        TgTween.Custom(TgTween.GetRandomId(), GameParamStorage.mgEffectsParam.mgAbilityWindowAlphaDelay, 0f, false, null, null, null, () => {
                Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.PASSIVE_ABILITY_WINDOW_SHOW);
        });
        yield break;
    }

    private IEnumerator _showWowTextCoroutine() {
        yield return new WaitForSeconds(GameParamStorage.mgEffectsParam.mgAbilityWindowWowTextDelay);
        EoUIRoot.get<WowTextEffect>().show(WowTextEffect.Mode.AbilityName, TextStorage.GetText("AbilityWindow_WowMessage"), Color.white, 0, 0);
    }

    protected override void onWindowShow() {
        // Buttons start out handled in every mode; only PreviewWithoutUnit locks them for a time,
        // through _enableButtonsCoroutine.
        _handleButtons = true;
        switch (mode) {
            case Mode.PreviewWithoutUnit:
                UIForm.ui_setActiveRec(_currentAbilityPanel, false);
                UIForm.ui_setActiveRec(_cancelButton, false);
                UIForm.ui_setActiveRec(_newIcon, false);
                // The ability animation is held at its first frame so _showAbilityCoroutine can
                // play it from the start after the reveal delay.
                sampleAnimation(EVT_PLAY_ABILITY, UIForm.SampleMethod.FirstFrame, true);
                _setAbility(UserData.GetCurrentDebriefingData().ability);
                Debug.Log("[OpenGraph]set ability " + UserData.GetCurrentDebriefingData().ability.Name);
                GameCore.Session.globalEventSystem.dispatch(new PassiveAbilityRecieved(UserData.GetCurrentDebriefingData().ability.AbilityData));
                _applyButton.GetComponentInChildren<UILabel>().text = TextStorage.GetText("Further_key");
                StartCoroutine(_showWindowCoroutine());
                // All coroutines start in the same frame, so their order on screen comes from each
                // one's configured delay and not from this call order.
                StartCoroutine(_playTransitionCoroutine());
                StartCoroutine(_showAbilityCoroutine());
                StartCoroutine(_hideWorldCoroutine());
                StartCoroutine(_changeLayerCoroutine());
                StartCoroutine(_enableButtonsCoroutine());
                StartCoroutine(_showWowTextCoroutine());
                break;
            case Mode.PreviewWithoutUnitNoAnimation:
                UIForm.ui_setActiveRec(_currentAbilityPanel, false);
                UIForm.ui_setActiveRec(_cancelButton, false);
                UIForm.ui_setActiveRec(_newIcon, false);
                _setAbility(UserData.GetCurrentDebriefingData().ability);
                sampleAnimation(EVT_PLAY_ABILITY, UIForm.SampleMethod.LastFrame, true);
                break;
            case Mode.PreviewWithUnit:
                // Without an ability on afterUnit, the method logs and returns before any widget
                // or the sell price is updated.
                if (afterUnit.MetagameAbility == null) {
                    log.Error("Unit doesn't have a metagame ability");
                    return;
                }
                Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.PASSIVE_ABILITY_WINDOW_SHOW);

                _applyButton.GetComponentInChildren<UILabel>().text = TextStorage.GetText("Apply_key");
                sampleAnimation(EVT_PLAY_ABILITY, UIForm.SampleMethod.LastFrame, true);
                _setCurrentAbility();
                _setAbility(afterUnit.MetagameAbility);

                break;
        }
        
        // The sell price shown is the current mission's etherForPassiveAbility.
        _sellPriceLabel.text = UserData.CurrentMission.etherForPassiveAbility.ToString();
    }

    protected override void onWindowHide() {
        Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.PASSIVE_ABILITY_WINDOW_HIDE);
    }

    protected override void onWindowHidden() {
        // Undoes playAbilityTransition by re-enabling both buttons, restoring the captured
        // position and scale and sampling the transition at its first frame.
        _sellButton.enabled = true;
        _applyButton.enabled = true;

        _skillParentObject.transform.localPosition = _skillParentObjectPosition;
        _skillParentObject.transform.localScale = _skillParentObjectScale;
        sampleAnimation(EVT_PLAY_ABILITY_TRANSITION, UIForm.SampleMethod.FirstFrame, true);
    }

    protected override void onAwake() {
        _skillParentObjectPosition = _skillParentObject.transform.localPosition;
        _skillParentObjectScale = _skillParentObject.transform.localScale;
        _applyButton.onAction += _onApplyButtonClick;
        _cancelButton.onAction += _onCancelButtonClick;
        _sellButton.onAction += _onSellButtonClick;
        // Back sells in both preview-without-unit modes, where the cancel button is hidden, and
        // cancels in PreviewWithUnit. Both go through onAction, so the _handleButtons lock applies
        // to them too.
        bindInputEvent(InputEvent.ButtonBack, () => {
            switch (mode) {
                case Mode.PreviewWithoutUnit:
                case Mode.PreviewWithoutUnitNoAnimation:
                    _sellButton.onAction();
                    break;
                case Mode.PreviewWithUnit:
                    _cancelButton.onAction();
                    break;
            }
        });
    }

    /// <summary>
    /// Registers both events so playAnimation and sampleAnimation can be used with them.
    /// </summary>
    protected override void onInitEvents() {
        registerEvent(EVT_PLAY_ABILITY);
        registerEvent(EVT_PLAY_ABILITY_TRANSITION);
    }

    /// <summary>
    /// Opens the shared window for the current debriefing ability. Apply opens the unit table in
    /// bonus-selection mode and, when a unit is picked, calls UserData.MgOrbUpgradeUnit with its
    /// collection id; sell grants the ether reward. Both actions hide the window, and woAnimation
    /// picks the no-animation mode and the non-animated show.
    /// </summary>
    public static void showWithoutUnit(bool woAnimation = false) {
        var dialogWindow = EoUIRoot.get<PassiveAbilityChangeWindow>();

        dialogWindow.mode = woAnimation ? Mode.PreviewWithoutUnitNoAnimation : Mode.PreviewWithoutUnit;
        dialogWindow.onApply = () => {
            var unitTableWindowDefault = EoUIRoot.get<UnitTableWindowDefault>();
            unitTableWindowDefault.show(unitTableWindowDefault.getMgBonusLogic(new UnitProcessor.MgBonusSelection()));
            unitTableWindowDefault.onApplySelectionCb = s => {
                var mgBonusSelection = (UnitProcessor.MgBonusSelection)s.selection;
                UserData.MgOrbUpgradeUnit(mgBonusSelection.unit.CollectionId);
            };
            dialogWindow.hide();
        };
        dialogWindow.onSell = () => {
            UserData.MgOrbEtherReward();
            dialogWindow.hide();
        };

        dialogWindow.show(woAnimation ? WindowMode.NotAnimated : WindowMode.Animated);
    }

    /// <summary>
    /// Plays the apply transition and moves the skill panel in world space to tweenPosition while
    /// scaling it to 0.3 locally, both after _skillTransitionDelay and lasting
    /// _skillTransitionDuration. The skill object is hidden when the move ends. Returns the total
    /// time, 0.2 + 0.5 = 0.7 seconds with the defaults, and apply and sell stay disabled until
    /// onWindowHidden.
    /// </summary>
    public float playAbilityTransition(Vector3 tweenPosition) {
        Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.PASSIVE_SKILL_APPLY);
        playAnimation(EVT_PLAY_ABILITY_TRANSITION, true);
        iTween.MoveTo(_skillParentObject, iTween.Hash(
            "position", tweenPosition,
            "time", _skillTransitionDuration,
            "delay", _skillTransitionDelay,
            "easetype", iTween.EaseType.linear,
            "islocal", false,
            "oncomplete", new Action<System.Object>(o => {
                UIForm.ui_setActiveRec(_skillObject, false);
            })
        ));
        iTween.ScaleTo(_skillParentObject, iTween.Hash(
            "scale", 0.3f * Vector3.one,
            "time", _skillTransitionDuration,
            "delay", _skillTransitionDelay,
            "easetype", iTween.EaseType.linear,
            "islocal", true
        ));

        _applyButton.enabled = false;
        _sellButton.enabled = false;

        return _skillTransitionDuration + _skillTransitionDelay;
    }
}
