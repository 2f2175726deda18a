/*
 * Shows one unit as a card in a fusion selection list and animates the experience bonus it would
 * give. setContent fills the card from a UnitInstance and clears earlier bonus visuals, while the
 * state property and updateState switch the selection effect and parameter widgets.
 * ActivateRaceIcon plays the bonus animations, or jumps to their end, by firing events registered
 * in onInitEvents. Input arrives through NGUI callbacks: OnClick, OnPress and OnDrag forward to
 * the public delegates, and OnPress also starts a countdown that onUpdate runs down to open a unit
 * window on a long tap. isSetted and wasSelected are shared by DeactivateAllRaceIcons and
 * ActivateRaceIcon to decide whether bonus visuals are replayed, sampled or skipped.
 */
using UnityEngine;
using Data;
using Extensions;
using Veltelix.Battle;
using Veltelix.BattleLogic;
using System;
using System.Collections;
using System.Collections.Generic;

public class FusionCreatureSlot : UIForm
{
	[SerializeField]
	private Transform _expBonusEffects;
	[SerializeField]
	private UISprite _blackBackground;
	[SerializeField]
	private UITexture _unitIcon;
	[SerializeField]
	private UILabel _levelLabel;
	[SerializeField]
	private GameObject _isInArmyObject;
	[SerializeField]
	private UISlicedProgressBar _expProgressBar;
	[SerializeField]
	private UISprite _raceIcon;
	[SerializeField]
	private UITexture _metagameAbilityIcon;
	[SerializeField]
	private GameObject _parametersObject;
	[SerializeField]
	private UILabel _expObject;
	[SerializeField]
	private UIMeshRenderer _doubleObj;
	[SerializeField]
	private UIMeshRenderer _flashObj;
	[SerializeField]
	private UISprite _classIcon;
	[SerializeField]
	private UISprite _frameIcon;
	[SerializeField]
	private GameObject _newUnit;
	/// <summary>
	/// When true, lets ActivateRaceIcon run again even though isSetted is already true;
	/// ActivateRaceIcon clears it after each run.
	/// </summary>
	public bool wasSelected;
	[SerializeField]
	private UIDragScrollView _dragContents;
	private bool? _lastViewed;
	/// <summary>
	/// Touch tracked for the long-tap countdown; null when no press is pending.
	/// </summary>
	private UICamera.MouseOrTouch _currentTouch;
	/// <summary>
	/// Seconds left before a held press opens the unit window; OnPress reloads it from
	/// unitWindowTapDelay on each press or release outside MODEL_PREVIEW.
	/// </summary>
	private float _showUnitWindowIn;
	/// <summary>
	/// True once ActivateRaceIcon has shown the bonus; later runs then sample the last animation
	/// frame and write the label with no delay, and DeactivateAllRaceIcons resets it.
	/// </summary>
	private bool isSetted;
	private List<UIWidget> widgets = new List<UIWidget>();
	/// <summary>
	/// Animation events played or sampled through FireOrSample; each must be registered in
	/// onInitEvents before use.
	/// </summary>
	private static Event EVT_ACTIVATE_BLACKBACKGROUND = Event.get("ACTIVATE_BLACKBACKGROUND");
	private static Event EVT_DEACTIVATE_BLACKBACKGROUND = Event.get("DEACTIVATE_BLACKBACKGROUND");
	private static Event EVT_ACTIVATE_DOUBLE = Event.get("ACTIVATE_DOUBLE");
	private static Event EVT_ACTIVATE_DOUBLE_VITAL = Event.get("ACTIVATE_DOUBLE_VITAL");
	private static Event EVT_ACTIVATE_DOUBLE_CHAOT = Event.get("ACTIVATE_DOUBLE_CHAOT");
	private static Event EVT_ACTIVATE_DOUBLE_KINET = Event.get("ACTIVATE_DOUBLE_KINET");
	private static Event EVT_ACTIVATE_VITAL = Event.get("ATIVATE_VITAL");
	private static Event EVT_ACTIVATE_CHAOT = Event.get("ACTIVATE_CHAOT");
	private static Event EVT_ACTIVATE_KINET = Event.get("ACTIVATE_KINET");
	private static Event EVT_ACTIVATE_EXP = Event.get("ACTIVATE_EXP");
	private static Event EVT_ACTIVATE_FLASH = Event.get("ACTIVATE_FLASH");
	[SerializeField]
	public float width = 124f;
	[SerializeField]
	public float height = 164f;
	/// <summary>
	/// Level label gradient for ordinary units; SetLevelLabel uses the ether pair below when the
	/// unit IsEther.
	/// </summary>
	[SerializeField]
	private Color32 _levelGradientTop = new Color32(235, 255, 143, 255);
	[SerializeField]
	private Color32 _levelGradientBottom = new Color32(230, 159, 46, 255);
	[SerializeField]
	private Color32 _levelEtherGradientTop = new Color32(6, 238, 253, 255);
	[SerializeField]
	private Color32 _levelEtherGradientBottom = new Color32(6, 238, 253, 255);
	private bool _shouldBeActive = true;
	/// <summary>
	/// True while this slot has shown the long-tap window, so onUpdate can hide it once the tracked
	/// touch ends.
	/// </summary>
	private bool _longTapWindowActive;
	private FusionSlotSelectionEffect _selectionEffect;
	private UnitInstance _unitInstance;
	private State _state;
	public Vector3 passiveAbilityPos
	{
		get
		{
			return _metagameAbilityIcon.transform.position;
		}
	}
	public UnitInstance unitInstance
	{
		get
		{
			return _unitInstance;
		}
		set
		{
			_unitInstance = value;
		}
	}
	public void SetLevelLabelText(string txt)
	{
		_levelLabel.text = txt;
	}

	/// <summary>
	/// Writes level and max level into the label's localized format and picks the ether or ordinary
	/// gradient; a null unit leaves the label untouched.
	/// </summary>
	public void SetLevelLabel(UnitInstance unit)
	{
		if (unit == null)
		{
			return;
		}
		_levelLabel.applyLocalizeDefault(new object[]
		{
			unit.Level,
			unit.MaxLevel
		});
		if (unit.IsEther)
		{
			_levelLabel.gradientTop = _levelEtherGradientTop;
			_levelLabel.gradientBottom = _levelEtherGradientBottom;
		}
		else
		{
			_levelLabel.gradientTop = _levelGradientTop;
			_levelLabel.gradientBottom = _levelGradientBottom;
		}
	}
	public State state
	{
		get
		{
			return _state;
		}
		set
		{
			_state = value;
			// The value is always stored, but visuals are applied only while the slot is active;
			// an inactive slot shows the new state only after a later updateState call.
			if (!ui_isActive(this))
			{
				return;
			}
			updateState();
		}
	}
	public bool shouldBeActive
	{
		get
		{
			return _shouldBeActive;
		}
		set
		{
			_shouldBeActive = value;
            // Toggles only on a real change, and the exp label comes back only if the slot becomes
            // active while SELECTED.
            if (ui_isActive(this) != value)
			{
				ui_setActiveRec(this, value);
				ui_setActiveRec(_expObject, value && _state == State.SELECTED);
			}
		}
	}
	/// <summary>
	/// onStart runs at once, before the alpha tween to 1 starts; onComplete runs when the tween
	/// finishes, with duration, delay and curve taken from uiParam.
	/// </summary>
	public void BeginAppearance(Action onStart = null, Action onComplete = null)
	{
		if (onStart != null)
		{
			onStart();
		}
		TgTween.ValueTo(this, "alpha", 1f, GameParamStorage.uiParam.baseAppearanceAlphaDuration, GameParamStorage.uiParam.baseAppearanceAlphaDelay, false, GameParamStorage.uiParam.baseAppearanceAlphaCurve, null, null, delegate
		{
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}
	/// <summary>
	/// Mirror of BeginAppearance that tweens alpha to 0 with the disappearance parameters.
	/// </summary>
	public void BeginDissapearnace(Action onStart = null, Action onComplete = null)
	{
		if (onStart != null)
		{
			onStart();
		}
		TgTween.ValueTo(this, "alpha", 0f, GameParamStorage.uiParam.baseDisappearanceAlphaDuration, GameParamStorage.uiParam.baseDisappearanceAlphaDelay, false, GameParamStorage.uiParam.baseDisappearanceAlphaCurve, null, null, delegate
		{
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}
	/// <summary>
	/// Resets every bonus visual: destroys spawned effect children, hides the exp, double, flash
	/// and background widgets, stops a pending SetLabelWithDelay so it cannot overwrite the label,
	/// and clears isSetted so the next ActivateRaceIcon plays its animations again.
	/// </summary>
	public void DeactivateAllRaceIcons()
	{
		if (_expBonusEffects != null)
		{
			foreach (Transform child in _expBonusEffects)
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}
		if (_expObject != null)
		{
			ui_setActiveRec(_expObject, false);
		}
		if (_doubleObj != null)
		{
			ui_setActiveRec(_doubleObj, false);
		}
		if (_flashObj != null)
		{
			ui_setActiveRec(_flashObj, false);
		}
		if (_blackBackground != null)
		{
			ui_setActiveRec(_blackBackground, false);
		}
		base.StopAllCoroutines();
		isSetted = false;
	}
	/// <summary>
	/// Creates the selection effect on first use from the CommonResources prefab and parents it at
	/// the slot's origin with unit scale; later calls reuse it. False means no prefab or a failed
	/// cast, and the caller then skips the tweens.
	/// </summary>
	private bool IsSelectionEffectCreated()
	{
		if (_selectionEffect != null)
		{
			return true;
		}
		if (CommonResources.instance.fusionSlot.SelectionEffect == null)
		{
			return false;
		}
		_selectionEffect = (UnityEngine.Object.Instantiate(CommonResources.instance.fusionSlot.SelectionEffect, Vector3.zero, Quaternion.identity) as FusionSlotSelectionEffect);
		if (_selectionEffect == null)
		{
			return false;
		}
		Transform component = _selectionEffect.GetComponent<Transform>();
		component.parent = base.transform;
		component.localPosition = Vector3.zero;
		component.localScale = Vector3.one;
		return true;
	}
	private void SetObjectsActive(UIMeshRenderer[] objects, bool active)
	{
		// A null array does nothing, and null entries are skipped.
		if (objects == null)
		{
			return;
		}
		UIMeshRenderer[] array = objects;
		for (int i = 0; i < array.Length; i++)
		{
			UIMeshRenderer uIMeshRenderer = array[i];
			if (uIMeshRenderer != null)
			{
				ui_setActiveRec(uIMeshRenderer, active);
			}
		}
	}
	/// <summary>
	/// Replaces the base percentage that ActivateRaceIcon wrote with the full bonus once the delay
	/// has passed.
	/// </summary>
	private IEnumerator SetLabelWithDelay(float delay, int exp)
	{
		yield return new WaitForSeconds(delay);
		this._expObject.GetComponent<UILabel>().text = "+" + exp + "%";
		yield break;
	}
	/// <summary>
	/// Plays the event normally, or with sample true jumps to its last frame so a state that was
	/// already shown appears without replaying.
	/// </summary>
	private void FireOrSample(Event evt, bool sample)
	{
		if (!sample)
		{
			fireEvent(evt, new object[0]);
		}
		else
		{
			sampleAnimation(evt, SampleMethod.LastFrame, true);
		}
	}
	/// <summary>
	/// Shows the experience bonus this unit gives: first the base percentage, then a double bonus,
	/// a same-race flash or the plain exp animation, with the first two later writing the full exp
	/// value into the label. needDouble takes precedence over a race match.
	/// </summary>
	public void ActivateRaceIcon(UnitRace baseRace, UnitRace race, int baseExp, int exp, bool needDouble)
	{
		// Once the bonus is set, a repeated call is ignored unless wasSelected asks for a refresh.
		if (!this.wasSelected && this.isSetted)
		{
			return;
		}
		ui_setActiveRec(this._expObject, true);
		this.FireOrSample(FusionCreatureSlot.EVT_ACTIVATE_EXP, this.isSetted);
		// The base percentage is truncated: baseExp 10 with kDefault 1.5 gives 15, shown as
		// "+15%".
		int num = (int)(baseExp * GameParamStorage.unitFusionParam.kDefault);
		this._expObject.GetComponent<UILabel>().text = "+" + num + "%";
		ui_setActiveRec(this._blackBackground, true);
		this.FireOrSample(FusionCreatureSlot.EVT_ACTIVATE_BLACKBACKGROUND, this.isSetted);
		if (needDouble)
		{
			if (EoUIRoot.@get<UnitTableWindowDefault>().isActive())
			{
				Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.FUSION_EXP_BONUS_ON_SELECT);
			}
			// The double animation follows baseRace but the spawned icons follow race; a baseRace
			// outside the three races uses the generic double object instead of icons.
			switch (baseRace)
			{
			case UnitRace.Vital:
				this.InstantiateBonusIcon(race, true);
				this.FireOrSample(FusionCreatureSlot.EVT_ACTIVATE_DOUBLE_VITAL, this.isSetted);
				break;
			case UnitRace.Chaot:
				this.InstantiateBonusIcon(race, true);
				this.FireOrSample(FusionCreatureSlot.EVT_ACTIVATE_DOUBLE_CHAOT, this.isSetted);
				break;
			case UnitRace.Kinet:
				this.InstantiateBonusIcon(race, true);
				this.FireOrSample(FusionCreatureSlot.EVT_ACTIVATE_DOUBLE_KINET, this.isSetted);
				break;
			default:
				ui_setActiveRec(this._doubleObj, true);
				this.FireOrSample(FusionCreatureSlot.EVT_ACTIVATE_DOUBLE, this.isSetted);
				break;
			}
			if (base.active)
			{
				// Coroutines only start on an active object; when isSetted is true the full value
				// is written with no delay.
				base.StartCoroutine(this.SetLabelWithDelay((!this.isSetted) ? GameParamStorage.uiParam.creatureSlotBonusExpDelay : 0f, exp));
			}
		}
		else if (baseRace == race)
		{
			// Same race without a double bonus: delayed full label, flash and a single race icon.
			if (base.active)
			{
				base.StartCoroutine(this.SetLabelWithDelay((!this.isSetted) ? GameParamStorage.uiParam.creatureSlotBonusExpDelay : 0f, exp));
			}
			ui_setActiveRec(this._flashObj, true);
			this.FireOrSample(FusionCreatureSlot.EVT_ACTIVATE_FLASH, this.isSetted);
			if (EoUIRoot.@get<UnitTableWindowDefault>().isActive())
			{
				Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.FUSION_EXP_BONUS_ON_SELECT);
			}
			switch (race)
			{
			case UnitRace.Vital:
				this.InstantiateBonusIcon(race, false);
				this.FireOrSample(FusionCreatureSlot.EVT_ACTIVATE_VITAL, this.isSetted);
				break;
			case UnitRace.Chaot:
				this.InstantiateBonusIcon(race, false);
				this.FireOrSample(FusionCreatureSlot.EVT_ACTIVATE_CHAOT, this.isSetted);
				break;
			case UnitRace.Kinet:
				this.InstantiateBonusIcon(race, false);
				this.FireOrSample(FusionCreatureSlot.EVT_ACTIVATE_KINET, this.isSetted);
				break;
			// NoRace and any other value spawn no icon and only log an error; the flash is already
			// shown.
			case UnitRace.NoRace:
				Debug.LogError("No race for " + this.unitInstance.UnitData.Name);
				break;
			default:
				Debug.LogError("Unreachable code reached");
				break;
			}
		}
		else
		{
			// Races differ and no double bonus: only the exp animation runs, and the label keeps
			// the base percentage.
			ui_setActiveRec(this._expObject, true);
			this.FireOrSample(FusionCreatureSlot.EVT_ACTIVATE_EXP, this.isSetted);
		}
		// Marks the bonus as shown and consumes wasSelected, so the next call is skipped until one
		// of them changes.
		this.isSetted = true;
		this.wasSelected = false;
	}
	/// <summary>
	/// Spawns the race bonus icon, preceded by the second-tier icon when the bonus is double; a
	/// missing prefab is skipped, and races other than the three spawn nothing.
	/// </summary>
	private void InstantiateBonusIcon(UnitRace race, bool isDoubleBonus)
	{
		switch (race)
		{
		case UnitRace.Vital:
			if (isDoubleBonus && CommonResources.instance.fusionSlot.VitalBonus2)
			{
				this.InstantiateBonusIconAndParent(CommonResources.instance.fusionSlot.VitalBonus2);
			}
			if (CommonResources.instance.fusionSlot.VitalBonus)
			{
				this.InstantiateBonusIconAndParent(CommonResources.instance.fusionSlot.VitalBonus);
			}
			break;
		case UnitRace.Chaot:
			if (isDoubleBonus && CommonResources.instance.fusionSlot.ChaotBonus2)
			{
				this.InstantiateBonusIconAndParent(CommonResources.instance.fusionSlot.ChaotBonus2);
			}
			if (CommonResources.instance.fusionSlot.ChaotBonus)
			{
				this.InstantiateBonusIconAndParent(CommonResources.instance.fusionSlot.ChaotBonus);
			}
			break;
		case UnitRace.Kinet:
			if (isDoubleBonus && CommonResources.instance.fusionSlot.KinetBonus2)
			{
				this.InstantiateBonusIconAndParent(CommonResources.instance.fusionSlot.KinetBonus2);
			}
			if (CommonResources.instance.fusionSlot.KinetBonus)
			{
				this.InstantiateBonusIconAndParent(CommonResources.instance.fusionSlot.KinetBonus);
			}
			break;
		}
		traverseTree();
	}
	private void InstantiateBonusIconAndParent(GameObject prefab)
	{
		// Does nothing when the slot has no parent.
		if (parent == null)
		{
			return;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		Transform component = gameObject.GetComponent<Transform>();
		// The copy is instantiated at the world origin, so this position is zero and the icon ends
		// up at the origin of _expBonusEffects with unit scale.
		Vector3 position = component.position;
		component.parent = _expBonusEffects;
		component.localPosition = position;
		component.localScale = Vector3.one;
	}
	/// <summary>
	/// Loads a unit into the card after clearing bonus visuals, so effects from the previously
	/// shown unit do not remain; unit must not be null because its data is read at once.
	/// </summary>
	public void setContent(UnitInstance unit)
	{
		DeactivateAllRaceIcons();
		_unitInstance = unit;
		_unitIcon.textureName = _unitInstance.UnitData.Icon;
		if (_levelLabel != null)
		{
			_levelLabel.applyLocalizeDefault(new object[]
			{
				_unitInstance.Level.ToString(),
				_unitInstance.MaxLevel.ToString()
			});
		}
		// A max-level unit shows a full bar instead of its experience fraction.
		_expProgressBar.setValue((!_unitInstance.IsMaxLevel) ? _unitInstance.Experience01 : 1f);
		_raceIcon.spriteName = UnitDataLocale.GetRaceSpriteName(_unitInstance.UnitData);
		// Shows the unit's small metagame ability icon, or hides the icon when the unit has no
		// ability.
		if (_unitInstance.HasMetagameAbility)
		{
			ui_setActiveRec(_metagameAbilityIcon, true);
			SharedTypes.SettingType settingByTerrain = Ether.LevelGenerator.getSettingByTerrain(_unitInstance.MetagameAbility.AbilityData.Terrain);
			int level = _unitInstance.MetagameAbility.Level;
			_metagameAbilityIcon.textureName = _unitInstance.MetagameAbility.IconSmall;
		}
		else
		{
			ui_setActiveRec(_metagameAbilityIcon, false);
		}
		// Only Fighter and Tank set a class icon, with the sprite chosen by rarity; other classes
		// keep whatever atlas and sprite the icon already had.
		switch (unitInstance.UnitData.Class)
		{
		case UnitClass.Fighter:
			_classIcon.atlas = GameParamStorage.uiParamRarityIcons.arenaTooltipFighter.atlas;
			_classIcon.spriteName = GameParamStorage.uiParamRarityIcons.unitWindowFighter.getSpriteName(unitInstance.UnitData.Rarity);
			break;
		case UnitClass.Tank:
			_classIcon.atlas = GameParamStorage.uiParamRarityIcons.arenaTooltipTank.atlas;
			_classIcon.spriteName = GameParamStorage.uiParamRarityIcons.unitWindowTank.getSpriteName(unitInstance.UnitData.Rarity);
			break;
		}
		_classIcon.MakePixelPerfect();
		_frameIcon.atlas = GameParamStorage.uiParamRarityIcons.smallUnitCardFrame.atlas;
		_frameIcon.spriteName = GameParamStorage.uiParamRarityIcons.smallUnitCardFrame.getSpriteName(unitInstance.UnitData.Rarity);
		_frameIcon.MakePixelPerfect();
		if (_newUnit != null)
		{
            // The new-unit marker stays until the unit has been viewed.
            ui_setActiveRec(_newUnit, !unitInstance.WasViewed);
		}
	}
	/// <summary>
	/// Applies state to the widgets: only SELECTED creates and starts the selection effect, the
	/// other states stop it if it exists, and MODEL_PREVIEW hides the parameters but keeps the
	/// level label. It then refreshes the army, ability and new-unit markers from _unitInstance,
	/// which must already be set.
	/// </summary>
	public void updateState()
	{
		switch (state)
		{
		case State.NORMAL:
			if (_selectionEffect != null)
			{
				_selectionEffect.StopTweens();
			}
			if (_parametersObject != null)
			{
				ui_setActiveRec(_parametersObject, true);
			}
			break;
		case State.HIGHLIGHTED:
			if (_selectionEffect != null)
			{
				_selectionEffect.StopTweens();
			}
			if (_parametersObject != null)
			{
				ui_setActiveRec(_parametersObject, true);
			}
			break;
		case State.SELECTED:
			if (IsSelectionEffectCreated())
			{
				_selectionEffect.StartTweens();
			}
			if (_parametersObject != null)
			{
				ui_setActiveRec(_parametersObject, true);
			}
			break;
		case State.MODEL_PREVIEW:
			if (_selectionEffect != null)
			{
				_selectionEffect.StopTweens();
			}
			if (_parametersObject != null)
			{
				ui_setActiveRec(_parametersObject, false);
			}
            ui_setActiveRec(_levelLabel, true);
			break;
		}
		if (_isInArmyObject != null)
		{
			_isInArmyObject.SetActive(_unitInstance.IsInDeck);
		}
        ui_setActiveRec(_metagameAbilityIcon, _unitInstance.HasMetagameAbility);
        ui_setActiveRec(_newUnit, !_unitInstance.WasViewed);
	}
	public void SetMetagameAbility()
	{
		ui_setActiveRec(_metagameAbilityIcon, _unitInstance.HasMetagameAbility);
	}
	public bool listDragEnabled
	{
		get
		{
			return _dragContents.enabled;
		}
		set
		{
			_dragContents.enabled = value;
			// Disabling also looks up the scroll view if it is not cached and sends it
			// Press(false), so the list lets go of the current touch.
			if (!value)
			{
				if (_dragContents.draggablePanel == null)
				{
					_dragContents.FindScrollView();
				}
				if (_dragContents.draggablePanel)
				{
					_dragContents.draggablePanel.SendMessage("Press", false);
				}
			}
		}
	}
	public Action<FusionCreatureSlot> onSlotClick;
	/// <summary>
	/// NGUI click callback; after a long tap onUpdate clears the touch's clickNotification so this
	/// does not fire on release.
	/// </summary>
	private void OnClick()
	{
		if (onSlotClick != null)
		{
			onSlotClick(this);
		}
	}
	public Action<FusionCreatureSlot, bool> onSlotPress;
	/// <summary>
	/// Forwards the press, and on release re-enables list dragging. Outside MODEL_PREVIEW a press
	/// starts tracking the touch and restarts the countdown. The long-tap window is shown under the
	/// cursor on press and hidden on release.
	/// </summary>
	private void OnPress(bool pressed)
	{
		if (onSlotPress != null)
		{
			onSlotPress(this, pressed);
		}
		if(!pressed)
		{
			listDragEnabled = true;
		}
		if (state != State.MODEL_PREVIEW)
		{
			_currentTouch = (pressed ? UICamera.currentTouch : null);
			_showUnitWindowIn = GameParamStorage.uiParam.unitWindowTapDelay;
		}
		if (pressed)
		{
			LongTapWindow longTapWindow = EoUIRoot.@get<LongTapWindow>();
			longTapWindow.ShowUnderMouseCursor();
			_longTapWindowActive = true;
		}
		else
		{
			LongTapWindow longTapWindow2 = EoUIRoot.@get<LongTapWindow>();
			longTapWindow2.Hide();
			_longTapWindowActive = false;
		}
	}

	/// <summary>
	/// Clears the long-tap flag so onUpdate no longer hides the long-tap window.
	/// </summary>
	public void OnWindowShow()
	{
		_longTapWindowActive = false;
	}

	public System.Action<FusionCreatureSlot, Vector2> onSlotDrag;
	private void _onInfoClick(GameObject go)
	{
		EtherGUI.LogicTasksWrap.queueMetagameUnitWindow(unitInstance, false, null, false, true);
	}

	private void OnDrag(Vector2 delta)
	{
		if (onSlotDrag != null)
		{
			onSlotDrag(this, delta);
		}
	}
	/// <summary>
	/// Runs the long-tap countdown while the tracked touch can still produce a click. Moving off
	/// the slot drops tracking; reaching zero cancels the pending click, stops list dragging and
	/// queues the fusion unit window. For example, a 0.5 s delay at 60 frames per second opens the
	/// window after about 30 frames.
	/// </summary>
	protected override void onUpdate()
	{
		if(_currentTouch != null && _currentTouch.clickNotification != UICamera.ClickNotification.None)
		{
			if(UICamera.hoveredObject != gameObject)
			{
				_currentTouch = null;
				return;
			}
			if(_showUnitWindowIn <= 0f)
			{
				_currentTouch.clickNotification = UICamera.ClickNotification.None;
				listDragEnabled = false;
				_currentTouch = null;
                EtherGUI.LogicTasksWrap.queueFusionSelectionUnitWindow(_unitInstance, false, null, false);
				return;
			}
			_showUnitWindowIn -= realTimeDelta;
		}
		else if(_longTapWindowActive)
		{
			EoUIRoot.@get<LongTapWindow>().Hide();
			_longTapWindowActive = false;
		}
	}

	protected override void onAwake()
	{
		// Replaces the serialized reference with the drag component on this same object.
		_dragContents = GetComponent<UIDragScrollView>();
	}
	/// <summary>
	/// Each event FireOrSample uses must be registered here before it can be fired or sampled.
	/// </summary>
	protected override void onInitEvents()
	{
		registerEvent(FusionCreatureSlot.EVT_ACTIVATE_BLACKBACKGROUND);
		registerEvent(FusionCreatureSlot.EVT_DEACTIVATE_BLACKBACKGROUND);
		registerEvent(FusionCreatureSlot.EVT_ACTIVATE_DOUBLE);
		registerEvent(FusionCreatureSlot.EVT_ACTIVATE_DOUBLE_CHAOT);
		registerEvent(FusionCreatureSlot.EVT_ACTIVATE_DOUBLE_KINET);
		registerEvent(FusionCreatureSlot.EVT_ACTIVATE_DOUBLE_VITAL);
		registerEvent(FusionCreatureSlot.EVT_ACTIVATE_VITAL);
		registerEvent(FusionCreatureSlot.EVT_ACTIVATE_CHAOT);
		registerEvent(FusionCreatureSlot.EVT_ACTIVATE_EXP);
		registerEvent(FusionCreatureSlot.EVT_ACTIVATE_FLASH);
		registerEvent(FusionCreatureSlot.EVT_ACTIVATE_KINET);
	}

	public enum State
	{
		NORMAL,
		HIGHLIGHTED,
		SELECTED,
		MODEL_PREVIEW
	}
}
