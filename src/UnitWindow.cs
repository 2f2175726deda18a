/*
 * Fills a unit card window from either a collection unit or a live battle unit, and manages its
 * share, sell and close buttons. Callers set unitInstance or unitInBattle and currentLocation,
 * then call setContent. setContent writes name, race, level, stats, abilities, statuses, price and
 * experience into the serialized widgets, and picks the share and sell modes. SetShareButton and
 * SetSellButtonEnabled each store one flag and rerun SetButtons, which derives panel visibility
 * from both flags together. Button handlers wired in onAwake hide or close the UnitWindowRoot and
 * queue dialogs. When the user backs out, they re-queue a copy of the window task so the card
 * reappears.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Extensions;
using EtherGUI;
using System;
using Veltelix.Common;
using Veltelix.Battle;
using Veltelix.BattleLogic;
using Logic;
using Audio;
using System.Collections.ObjectModel;
using WindowMode = UIWindow.WindowMode;

/// <summary>
/// The share mode and the sell flag are the state that SetButtons reads, so change either one only
/// through its setter; that keeps the panels consistent.
/// </summary>
public class UnitWindow : UIForm
{
    /// <summary>
    /// In SetButtons, Bottom shows the bottom share panel, forces the bottom button panel on and
    /// hides the sell panel. Left shows only the side share panel, and Off hides both share panels.
    /// </summary>
    public enum ShareButtonMode
    {
        Off,
        Left,
        Bottom
    }

    /// <summary>
    /// Only Battle changes the layout in setContent: the layers are recentered, the background is
    /// hidden and sharing is off. Metagame, BattleBriefing, Battle and Fusion always disable
    /// selling. The other locations disable it only while the ether world is in its BattleArena
    /// state.
    /// </summary>
    public enum ShowLocation
    {
        Metagame,
        LayoutScene,
        BattleBriefing,
        Battle,
        FusionSelection,
        Fusion,
        BetweenWavesShop,
    }

    static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof (UnitWindow));

    /// <summary>
    /// Plain and ether variants of the level and name gradients; _setLvl and _setCrtName pick a
    /// pair by the unit's IsEther flag.
    /// </summary>
    [SerializeField] Color32 _levelGradientTop = new Color32(235, 255, 143, 255);
    [SerializeField] Color32 _levelGradientBottom = new Color32(230, 159, 46, 255);

    [SerializeField] Color32 _levelEtherGradientTop = new Color32(6, 238, 253, 255);
    [SerializeField] Color32 _levelEtherGradientBottom = new Color32(6, 238, 253, 255);

    [SerializeField] Color32 _nameGradientTop = new Color32(255, 255, 255, 255);
    [SerializeField] Color32 _nameGradientBottom = new Color32(255, 255, 255, 255);

    [SerializeField] Color32 _nameEtherGradientTop = new Color32(6, 238, 253, 255);
    [SerializeField] Color32 _nameEtherGradientBottom = new Color32(6, 238, 253, 255);

    [SerializeField] UnitPreviewInstance _unitPreview;
    [SerializeField] UILabel _nameLabel;
    [SerializeField] UISprite _raceIcon;
    [SerializeField] UILabel _attackLabel;
    [SerializeField] UILabel _healthLabel;
    [SerializeField] UISprite _classTankIcon;
    [SerializeField] UISprite _classFighterIcon;
    [SerializeField] UITexture _abilityIcon;
    [SerializeField] UILabelHyperLinker _abilityDescLabel;
    [SerializeField] UITexture _passiveAbilityIcon;
    [SerializeField] UISprite _passiveAbilityCorruptedIcon;
    [SerializeField] UISprite _passiveAbilityEmptyIcon;
    [SerializeField] GameObject _shareLeftPanel;
    [SerializeField] UIButton2 _shareLeftButton;
    [SerializeField] GameObject _shareBottomPanel;
    [SerializeField] UIButton2 _shareBottomButton;
    [SerializeField] GameObject _bottomButtonPanel;
    [SerializeField] GameObject _sellPanel;
    [SerializeField] UIButton2 _sellButton;
    [SerializeField] UIButton2 _closeButton;
    [SerializeField] UIButton2 _passiveAbilityButton;
    [SerializeField] GameObject _closeCenterButtonPanel;
    [SerializeField] UIButton2 _closeCenterButton;
    [SerializeField] UILabel _levelLabel;
    [SerializeField] UISlicedProgressBar _expProgressBar;
    [SerializeField] GameObject _inTheDeckMark;
    [SerializeField] UILabel _sellingPriceLabel;

    [SerializeField] GameObject _layer1;
    [SerializeField] GameObject _layer2;
    [SerializeField] GameObject _layer3;
    [SerializeField] UITexture _background;
    [SerializeField] UIWidget _leftBackground;
    [SerializeField] UIWidget _rightBackground;

    [SerializeField] GameObject _rightFrame;
    [SerializeField] GameObject _leftFrame;

    /// <summary>
    /// Filled in order by _setStatuses, buffs first and then debuffs, with no gaps. Slots after the
    /// last shown status stay hidden.
    /// </summary>
    [SerializeField] List<UnitStateSlot> _unitStateSlots;

    /// <summary>
    /// Chosen by the unit's race while the background is visible. A race other than these three
    /// leaves the previous material in place.
    /// </summary>
    [SerializeField] Material _chaotBackground;
    [SerializeField] Material _kinetBackground;
    [SerializeField] Material _vitalBackground;

    /// <summary>
    /// The first arrow's active state feeds the share placement choice in setContent, and
    /// deactivateback turns all of the arrows off.
    /// </summary>
    [SerializeField] UISprite[] arrowsSprite;

    /// <summary>
    /// Holds either a collection unit alone, or a battle unit together with its UnitInstance. The
    /// property setters keep these two in step.
    /// </summary>
    UnitInstance m_unitInstance;
    Unit m_unitInBattle;
    PassiveAbility _passiveAbility;
    UnitWindowSkin _skin;
    ShareButtonMode _shareButtonMode;
    bool _sellButtonEnabled = true;

    /// <summary>
    /// Fixed display order of statuses. When a unit has more matching statuses than there are
    /// slots, the later debuffs are the ones dropped.
    /// </summary>
    static BuffType[] s_buffsToShow = new BuffType[] { BuffType.IncreaseAttack, BuffType.HealOverTime, BuffType.AbsorbShield };
    static DebuffType[] s_debuffsToShow = new DebuffType[] { DebuffType.DecreaseAttack, DebuffType.DecreaseDefence };

    public ShowLocation currentLocation = ShowLocation.Metagame;
    /// <summary>
    /// Called with the sold unit's CollectionId, which is -1 for units outside the collection,
    /// before the sale itself is carried out.
    /// </summary>
    public Action<int> _onUnitSold;

    UnitWindowAbilitySlot _activeTooltipSlot;
    float? _hideNewIn;
    bool _closeResourcesPanelOnHide;
    Vector3 _hintPos = Vector3.zero;
    static int _resourcesPanelLayer = int.MinValue;

    public GameObject leftFrame
    {
        get { return _leftFrame; }
    }

    public GameObject rightFrame
    {
        get { return _rightFrame; }
    }

    public UIWidget leftBackground
    {
        get { return _leftBackground; }
    }

    public UIWidget rightBackground
    {
        get { return _rightBackground; }
    }

    public UnitWindowSkin skin
    {
        get { return _skin; }
    }

    public UnitInstance unitInstance
    {
        get { return m_unitInstance; }
        // Assigning a non-null instance drops any battle unit, so setContent then shows collection
        // stats. Assigning null keeps the battle unit reference.
        set
        {
            m_unitInstance = value;
            if (value != null)
            {
                m_unitInBattle = null;
            }
        }
    }

    public Unit unitInBattle
    {
        get { return m_unitInBattle; }
        // Also replaces unitInstance with the battle unit's UnitInstance, or clears it on null, so
        // setContent can read card data from unitInstance in both cases.
        set
        {
            m_unitInBattle = value;
            m_unitInstance = value == null ? null : value.UnitInstance;
        }
    }

    public UnitPreviewInstance unitPreview
    {
        get { return _unitPreview; }
    }


    /// <summary>
    /// Merges the bounds of every skinned mesh under the second layer, including inactive ones.
    /// Each mesh's bounds are first widened to a square footprint, so extents (1, 2, 3) become (3,
    /// 2, 3). With no meshes it returns an empty Bounds at the origin.
    /// </summary>
    Bounds _getUnitBounds()
    {
        Bounds? b = null;
        foreach (var smr in _layer2.GetComponentsInChildren<SkinnedMeshRenderer>(true))
        {
            var bounds = smr.bounds;
            float size = Mathf.Max(bounds.extents.x, bounds.extents.z);
            bounds.extents = new Vector3(size, bounds.extents.y, size);
            if (b.HasValue) bounds.Encapsulate(b.Value);
            b = bounds;
        }
        return b.HasValue ? b.Value : new Bounds();
    }

    public void playDesaturationEffect()
    {
    }

    /// <summary>
    /// Hides every arrow sprite. After this, setContent treats the arrow as not displayed, which
    /// can move the share button to the bottom.
    /// </summary>
    public void deactivateback()
    {
        UISprite[] arrowsSpriteArr = arrowsSprite;
        foreach (var i in arrowsSpriteArr)
        {
            ui_setActiveRec(i, false);
        }
    }

    /// <summary>
    /// Touches the mark only when the collection is loaded; otherwise the mark keeps its previous
    /// state.
    /// </summary>
    public void _setInDeck()
    {
        if (DataSync.UnitCollection != null)
        {
            ui_setActiveRec(_inTheDeckMark, unitInstance.IsInDeck);
        }
    }

    /// <summary>
    /// Needs unitInstance to be set. Set currentLocation first, because it selects the preview, the
    /// share mode and the sell behavior.
    /// </summary>
    public void setContent()
    {
        if (unitInstance == null)
            Debug.LogError("Creature is null.");

        var ud = unitInstance.UnitData;
        // Hides every status slot up front; only the live battle branch below refills them.
        foreach (var usl in _unitStateSlots)
        {
            ui_setActiveRec(usl, false);
        }

        if (currentLocation != ShowLocation.Battle)
        {
            _unitPreview.showUnit(unitInstance.UnitData.Prefab);
            _unitPreview.setSkin(unitInstance.UnitData.Skin);

            if (!UserData.Stats.TutorialCompleted)
            {
                SetShareButton(ShareButtonMode.Off);
            }
            else
            {
                // The share button goes to the bottom only after the tutorial, while the unit is
                // not in DiscoveredUnits and no first arrow is showing. A boss battle with a live
                // arena forces Bottom regardless.
                bool arrowNotDisplay = arrowsSprite == null || arrowsSprite.Length == 0 || !(ui_isActive(arrowsSprite[0]));
                bool shareBottom = (UserData.Stats.TutorialCompleted && !UserData.Stats.DiscoveredUnits.Contains(ud.Id)) && arrowNotDisplay;

                if ((Battle.Type == Veltelix.Battle.BattleType.Boss) && (Battle.arenaMain != null))
                {
                    shareBottom = true;
                }
                SetShareButton(shareBottom ? ShareButtonMode.Bottom : ShareButtonMode.Left);
            }
        }
        else
        {
            // In battle the three layers are recentered and the background is hidden.
            _layer1.transform.localPosition = Vector3.zero;
            _layer2.transform.localPosition = Vector3.zero;
            _layer3.transform.localPosition = Vector3.zero;
            ui_setActiveRec(_background, false);

            SetShareButton(ShareButtonMode.Off);
        }
        _setCrtName(unitInstance);
        _setRace(unitInstance);
        _setLvl(unitInstance.Level, unitInstance.MaxLevel, unitInstance.IsEther);

        // Live values are used only when a battle unit exists, an arena is present and the battle
        // is not Idle. Otherwise the instance's passive-bonus stats are shown.
        if (this.unitInBattle != null && Battle.arenaMain != null && Battle.State != Battle.StateType.Idle)
        {
            // Keeps the buff part of Attack (Attack - AttackBase) and adds AttackBase scaled by
            // the auto-attack bonus, rounded half up. For example, Attack 120, AttackBase 100 and
            // bonus 0.25 give 20 + (int)125.5 = 145.
            _setAttack(
                unitInBattle.Attack -
                unitInBattle.AttackBase +                                               // real full attack power of the unit
                (int)(unitInBattle.AttackBase * (1f + unitInBattle.AutoAttackDamageBonus) + 0.5f)); // new attack - calculate after AutoAttackbonus
            _setHealth(unitInBattle.Health);
            _setStatuses(unitInBattle);
            _setActiveAbility(unitInBattle);
        }
        else
        {
            _setAttack(unitInstance.AttackWithPassiveBonus);
            _setHealth(unitInstance.HealthWithPassiveBonus);

            _setActiveAbility(unitInstance);
        }
        _setPassiveAbilities(unitInstance);
        _setClass(unitInstance.UnitData.Class);
        _setUnitPrice(unitInstance.SellingPrice);
        // A max-level unit shows a full bar whatever its Experience01 is.
        _setExp(!unitInstance.IsMaxLevel ? (float)unitInstance.Experience01 : 1f );

        // Units outside the collection (CollectionId -1) skip the in-deck mark.
        if (unitInstance.CollectionId != -1)
        {
            _setInDeck();
        }

        // The background is shown everywhere except in battle.
        ui_setActiveRec(_background, currentLocation != ShowLocation.Battle);
        if (ui_isActive(_background))
        {
            switch (unitInstance.UnitData.Race)
            {
                case UnitRace.Chaot:
                    _background.material = _chaotBackground;
                    break;
                case UnitRace.Kinet:
                    _background.material = _kinetBackground;
                    break;
                case UnitRace.Vital:
                    _background.material = _vitalBackground;
                    break;
            }
        }

        // The feature flag sets a baseline first; the location switch below can only turn selling
        // off, never back on.
        if (_sellPanel != null)
        {
            SetSellButtonEnabled(GameCore.isFeatureEnabled(SharedTypes.GameFeature.SellCreature));
        }

        switch (currentLocation)
        {
            case ShowLocation.Metagame:
            case ShowLocation.BattleBriefing:
            case ShowLocation.Battle:
            case ShowLocation.Fusion:
                SetSellButtonEnabled(false);
                break;

            default:
                if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.BattleArena)
                {
                    SetSellButtonEnabled(false);
                }
                break;
        }
    }

    /// <summary>
    /// Stores the flag and immediately recomputes all button panels.
    /// </summary>
    public void SetSellButtonEnabled(bool enabled)
    {
        _sellButtonEnabled = enabled;
        SetButtons();
    }

    /// <summary>
    /// A slot's SetContent reports whether the unit has that status, and the index advances only on
    /// a hit. For example, a unit with IncreaseAttack and DecreaseDefence fills slots 0 and 1. Each
    /// loop stops once the slots run out.
    /// </summary>
    void _setStatuses(Unit unit)
    {
        foreach (var s in _unitStateSlots)
        {
            ui_setActiveRec(s, false);
        }
        if (unit == null || _unitStateSlots.Count == 0)
        {
            return;
        }
        int slotIndex = 0;
        foreach (var bt in s_buffsToShow)
        {
            if (slotIndex >= _unitStateSlots.Count) break;
            if (_unitStateSlots[slotIndex].SetContent(unit, bt))
                ui_setActiveRec(_unitStateSlots[slotIndex++], true);
        }
        foreach (var dt in s_debuffsToShow)
        {
            if (slotIndex >= _unitStateSlots.Count) break;
            if (_unitStateSlots[slotIndex].SetContent(unit, dt))
                ui_setActiveRec(_unitStateSlots[slotIndex++], true);
        }
    }

    /// <summary>
    /// Swaps in a fresh copy from the collection by CollectionId. Going through the setter also
    /// drops any battle unit.
    /// </summary>
    void _updateUnitInstance()
    {
        unitInstance = UserData.UnitCollection.GetUnitCopy(unitInstance.CollectionId);
    }

    /// <summary>
    /// The special ability is the second entry in Abilities; with fewer than two entries, the icon
    /// and description are hidden and an error is logged. The callback given for condition tags
    /// fills UnitConditionTooltip with this unit and ability, then shows it.
    /// </summary>
    void _setActiveAbility(UnitInstance ui)
    {
        if (ui.Abilities.Count < 2)
        {
            ui_setActiveRec(_abilityIcon, false);
            ui_setActiveRec(_abilityDescLabel, false);
            _log.Error("Special ability is not defined, unitId: {0}", ui.UnitId);
            return;
        }

        Ability ability = ui.Abilities[1];

        _abilityIcon.textureName = ability.Icon;
        _abilityDescLabel.label.text = UnitConditionText.SetConditionTags(_abilityDescLabel, AbilityDataLocale.GetColoredDesc(ability, ui),
            (condition) =>
            {
                EoUIRoot.get<UnitConditionTooltip>().SetContent(condition, ui, ability);
                EoUIRoot.get<UnitConditionTooltip>().show(WindowMode.Animated);
            });
    }

    /// <summary>
    /// Works like the instance overload, but counts abilities on UnitData and takes the ability
    /// from SpecialAbility, so the description reflects the live battle unit.
    /// </summary>
    void _setActiveAbility(Unit unit)
    {
        if (unit.UnitData.Abilities.Count < 2)
        {
            ui_setActiveRec(_abilityIcon, false);
            ui_setActiveRec(_abilityDescLabel, false);
            _log.Error("Special ability is not defined, unitId: {0}", unit.UnitData.Id);
            return;
        }

        Ability ability = unit.SpecialAbility;

        _abilityIcon.textureName = ability.Icon;
        _abilityDescLabel.label.text = UnitConditionText.SetConditionTags(_abilityDescLabel, AbilityDataLocale.GetColoredDesc(ability, unit),
            (condition) =>
            {
                EoUIRoot.get<UnitConditionTooltip>().SetContent(condition, unit, ability);
                EoUIRoot.get<UnitConditionTooltip>().show(WindowMode.Animated);
            });
    }

    /// <summary>
    /// Reset first so the passive tooltip click handler sees null when the unit has no passive
    /// ability.
    /// </summary>
    void _setPassiveAbilities(UnitInstance ui)
    {
        _passiveAbility = null;
        if (!ui.HasPassiveAbility)
        {
            ui_setActiveRec(_passiveAbilityIcon, false);
            ui_setActiveRec(_passiveAbilityCorruptedIcon, false);
            ui_setActiveRec(_passiveAbilityEmptyIcon, true);

            return;
        }

        ReadOnlyCollection<PassiveAbility> abilities = ui.PassiveAbilities;
        // Takes the first entry that is non-null and valid; later valid entries are ignored.
        for (int i = 0; i < abilities.Count; i++)
        {
            if ((abilities[i] != null) && abilities[i].IsValid)
            {
                _passiveAbility = abilities[i];
                break;
            }
        }

        ui_setActiveRec(_passiveAbilityEmptyIcon, false);
        ui_setActiveRec(_passiveAbilityIcon, true);
        _passiveAbilityIcon.textureName = _passiveAbility.Icon;

        // A broken ability adds the corrupted overlay using its own sprite name.
        if (_passiveAbility.Broken)
        {
            ui_setActiveRec(_passiveAbilityCorruptedIcon, true);
            _passiveAbilityCorruptedIcon.spriteName = _passiveAbility.IconCorrupted;
        }
        else
        {
            ui_setActiveRec(_passiveAbilityCorruptedIcon, false);
        }
    }

    /// <summary>
    /// A class other than Fighter or Tank hides both icons.
    /// </summary>
    void _setClass(UnitClass unitClass)
    {
        ui_setActiveRec(_classFighterIcon, unitClass == UnitClass.Fighter);
        ui_setActiveRec(_classTankIcon, unitClass == UnitClass.Tank);
    }

    void _setAttack(int attack)
    {
        _attackLabel.text = attack.ToString();
    }

    void _setHealth(int health)
    {
        _healthLabel.text = health.ToString();
    }

    void _setCrtName(UnitInstance unit)
    {
        if (unit == null) return;
        // Ether units get the localized ether prefix and a space before the name.
        _nameLabel.text = string.Format("{0}{1}", 
            unit.IsEther ? TextStorage.GetText("UnitLocale_Ether") + ' ' : String.Empty,
            unit.UnitData.Name);
        if (unit.IsEther)
        {
            _nameLabel.gradientTop = _nameEtherGradientTop;
            _nameLabel.gradientBottom = _nameEtherGradientBottom;
        }
        else
        {
            _nameLabel.gradientTop = _nameGradientTop;
            _nameLabel.gradientBottom = _nameGradientBottom;
        }
    }

    void _setUnitPrice(int price)
    {
        _sellingPriceLabel.text = price.ToString();
    }

    void _setExp(float exp01)
    {
        _expProgressBar.setValue( exp01);
    }

    void _setLvl(int level, int maxLevel, bool etherCreature)
    {
        if (etherCreature)
        {
            _levelLabel.gradientTop = _levelEtherGradientTop;
            _levelLabel.gradientBottom = _levelEtherGradientBottom;
        }
        else
        {
            _levelLabel.gradientTop = _levelGradientTop;
            _levelLabel.gradientBottom = _levelGradientBottom;
        }

        // The label text comes from localization applied with the current and maximum level.
        _levelLabel.applyLocalizeDefault(level, maxLevel);
    }

    void _setRace(UnitInstance ui)
    {
        _raceIcon.spriteName = UnitDataLocale.GetRaceSpriteName(ui.UnitData);
    }

    public void onCloseClick()
    {
        EoUIRoot.get<UnitWindowRoot>().onButtonClose();
    }

    /// <summary>
    /// Only the bottom share button is handled here.
    /// </summary>
    void _onClick(GameObject go)
    {
        if (go == _shareBottomButton.gameObject) onShareClick();
    }

    /// <summary>
    /// Does nothing without a valid session. Otherwise it closes the window and detaches its
    /// onClose callback, so closing does not fire it yet. Every outcome below either restores the
    /// saved callback or runs it.
    /// </summary>
    public void onShareClick()
    {
        UnitInstance ui = m_unitInstance;
        var window = EoUIRoot.get<UnitWindowRoot>();

        if (GameCore.Session.IsValid)
        {
            window.onButtonClose();

            Debug.LogError(window.onClose != null ? "not null" : "null");
            Action saved = window.onClose;
            window.onClose = null;

            // Queues the share task. A cancelled share re-queues a copy of the window task and
            // restores onClose, so the card comes back. A failed or completed share runs the saved
            // callback and closes the window.
            Action onShare = delegate
            {
                Debug.Log("Shared KOSTYL");

                GameCore.Session.TaskManager.addTask(new FacebookShareTask(ui, r =>
                {
                    switch (r)
                    {
                        case FacebookShareTask.ResultType.Cancelled:
                            GameCore.Session.TaskManager.addTask(window.getTaskCopy(ui));
                            window.onClose = saved;
                            break;
                        case FacebookShareTask.ResultType.Failed:
                            if (saved != null) saved();
                            window.onButtonClose();
                            break;
                        case FacebookShareTask.ResultType.Shared:
                            if (saved != null) saved();
                            window.onButtonClose();
                            break;
                    }
                }));

                SoundManager.Singleton.PlaySoundOneShot(MgSound.UNIT_WINDOW_SHARE);
            };

            // With status OK the share starts at once. With Disconnected the user is asked to sign
            // in, and the share runs after the connect window succeeds. Any other status restores
            // onClose and shows an info message whose button opens the social networks window.
            var status = GameCore.Session.SocialManager.GetNetworkStatus("fb");
            if (status == Social.NetworkStatus.OK)
            {
                onShare();
            }
            else if (status == Social.NetworkStatus.Disconnected) // user should log in <=> status == NotLogged
            {
                window.hide(WindowMode.Animated);
                LogicTasksWrap.queueDialogMessageTask(
                    TextStorage.GetText("need_to_log_into_facebook"),
                    TextStorage.GetText("Sign_key"),
                    TextStorage.GetText("Cancel_key"), () =>
                    {
                        EoUIRoot.get<SocialConnectWindow>().show("fb", onShare);
                        EoUIRoot.get<UIDialogBox>().hide();
                    }, () =>
                    {
                        EoUIRoot.get<UIDialogBox>().hide();
                        // Declining the sign-in reopens the card and puts the saved close callback
                        // back.
                        GameCore.Session.TaskManager.addTask(window.getTaskCopy(ui));
                        window.onClose = saved;
                    });
            }
            else
            {
                window.onClose = saved;
                // facebook doesnt work, but we`ll let user to know, that he should log into facebook
                string buttonText = TextStorage.GetText("facebook_disabled_problem");
                string primaryButtonText = TextStorage.GetText("explore_buttton");
                string secondaryButtonText = string.Empty;
                Action onPrimaryButtonClick = delegate
                {
                    EoUIRoot.get<SocialNetworksWindow>().show();
                };
                LogicTasksWrap.queueInfoMessageTask(
                    buttonText,
                    primaryButtonText,
                    secondaryButtonText,
                    onPrimaryButtonClick
                );
            }
        }
    }

    /// <summary>
    /// Hides the window before anything else. If the collection refuses a sale, it shows the
    /// minimum deck size message and reopens the card once that message is dismissed.
    /// </summary>
    void _onSellClick()
    {
        UnitInstance ui = m_unitInstance;
        var unitWindow = EoUIRoot.get<UnitWindowRoot>();
        unitWindow.hide(WindowMode.Animated);

        if (!UserData.UnitCollection.CanSell())
        {
            Action infoAction = delegate
            {
                GameCore.Session.TaskManager.addTask(unitWindow.getTaskCopy(ui));
            };
            LogicTasksWrap.queueInfoMessageTask(TextStorage.ParseAndFormat("CreatureCard_TooFewCreatures", GameParamStorage.unitDeckParam.deckMinSize), string.Empty, string.Empty, infoAction);
            return;
        }

        // Notifies _onUnitSold, then sells by collection id, or sells the instance directly when
        // the id is -1. Finally it runs the close button's action to close the window.
        Action confirm = delegate
        {
            if (_onUnitSold != null)
                _onUnitSold(ui.CollectionId);
            if (ui.CollectionId == -1)
            {
                UserData.UnitCollection.SellWithoutCollection(ui);
            }
            else
            {
                UserData.UnitCollection.Sell(ui.CollectionId);
            }

            EoUIRoot.get<UIDialogBox>().hide(WindowMode.Animated);

            _closeButton.onAction();
        };

        // Reopens the card by queuing a copy of the window task.
        Action cancel = delegate
        {
            EoUIRoot.get<UIDialogBox>().hide();
            GameCore.Session.TaskManager.addTask(unitWindow.getTaskCopy(ui));
        };

        // The confirmation text differs for units that are currently in the deck.
        LogicTasksWrap.queueDialogMessageTask(
            TextStorage.GetText(!unitInstance.IsInDeck ? "CreatureCard_SellConfirmation" : "CreatureCard_SellCreatureFromArmy"),
            null, null,
            confirm, cancel);
    }

    /// <summary>
    /// Clicks do nothing when no valid passive ability was found in _setPassiveAbilities.
    /// </summary>
    void _onPassiveAbilityClick(GameObject go)
    {
        if (_passiveAbility != null)
        {
            PassiveAbilityTooltip p = EoUIRoot.get<PassiveAbilityTooltip>();

            p.SetContent(_passiveAbility);
            p.show(WindowMode.Animated);

            SoundManager.Singleton.PlaySoundOneShot(MgSound.BUTTON_PRESS);
        }
    }

    /// <summary>
    /// Looked up again on each access.
    /// </summary>
    UnitWindowRoot window { get { return EoUIRoot.get<UnitWindowRoot>(); } }

    public UIButton2 shareButton { get { return _shareLeftButton; } }

    /// <summary>
    /// The bottom panel shows when share is Bottom or selling is enabled; otherwise only the
    /// centered close button shows and the in-deck mark is hidden. For example, Left with selling
    /// off gives the center close panel. Bottom with selling on shows the bottom panel, but the
    /// sell panel is hidden.
    /// </summary>
    public void SetButtons()
    {
        bool isDeck = _shareButtonMode == ShareButtonMode.Bottom || _sellButtonEnabled;

        ui_setActiveRec(_bottomButtonPanel, isDeck);
        ui_setActiveRec(_closeCenterButtonPanel, !isDeck);
        if (isDeck) _setInDeck();
        else ui_setActiveRec(_inTheDeckMark, false);

        // The sell panel follows the sell flag here.
        ui_setActiveRec(_sellPanel, _sellButtonEnabled);

        // Runs after the sell panel line so that the Bottom case can override it.
        switch (_shareButtonMode)
        {
            case ShareButtonMode.Off:
                ui_setActiveRec(_shareBottomPanel, false);
                ui_setActiveRec(_shareLeftPanel, false);
                break;
            case ShareButtonMode.Left:
                ui_setActiveRec(_shareBottomPanel, false);
                ui_setActiveRec(_shareLeftPanel, true);
                break;
            case ShareButtonMode.Bottom:
                ui_setActiveRec(_shareLeftPanel, false);
                ui_setActiveRec(_shareBottomPanel, true);
                ui_setActiveRec(_sellPanel, false);
                break;
        }
    }

    public void SetShareButton(ShareButtonMode mode)
    {
        _shareButtonMode = mode;
        SetButtons();
    }

    protected override void onAwake()
    {
        _closeButton.onAction += onCloseClick;
        _closeCenterButton.onAction += onCloseClick;
        _shareLeftButton.onAction += onShareClick;
        
        // Replaces any earlier handler rather than adding one, and forwards to the left button's
        // action, so both buttons run onShareClick.
        _shareBottomButton.onAction = delegate
        {
            _shareLeftButton.onAction();
        };
        
        _sellButton.onAction += _onSellClick;
        getEventListener(_passiveAbilityButton).onClick += _onPassiveAbilityClick;

        // The skin component is read from this same game object.
        _skin = GetComponent<UnitWindowSkin>();
    }
}
