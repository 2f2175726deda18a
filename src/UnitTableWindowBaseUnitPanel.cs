/*
 * Shows the base unit chosen for fusion, together with a preview of what the selected feeder units
 * would add. setContent clones the base unit, gives the clone the experience from UnitProcessor's
 * enhance result, and fills the labels and both experience bars from the difference between clone
 * and original. The handlers installed through onResetBaseUnit call back to the owner.
 * BeginAppearance and BeginDissapearance fade the panel's alpha, and the text panel appears only
 * after a fade-in completes.
 */
using Audio;
using UnityEngine;
using Extensions;

public class UnitTableWindowBaseUnitPanel : UIForm
{
    [SerializeField]
    private UITexture _unitIcon;
    [SerializeField]
    private UITexture _passiveAbility;
    [SerializeField]
    private UISprite _raceIcon;
    [SerializeField]
    private UILabel _unitNameLabel;
    [SerializeField]
    private UILabel _expBonusLabel;
    [SerializeField]
    private UILabel _oldHealthLabel;
    [SerializeField]
    private UILabel _newHealthLabel;
    [SerializeField]
    private UILabel _oldAttackLabel;
    [SerializeField]
    private UILabel _newAttackLabel;
    [SerializeField]
    private UILabel _newLvlLabel;
    [SerializeField]
    private UISlicedProgressBar _expProgressBar;
    [SerializeField]
    private UISlicedProgressBar _expDeltaProgressBar;

    [SerializeField]
    private UnitInstance m_baseUnit;
    [SerializeField]
    private UIButton2 m_buttonClose;
    [SerializeField]
    private GameObject _baseTextPanel;
    public UnitInstance baseUnit
    {
        get { return m_baseUnit; }
    }
    public UIButton2 buttonClose
    {
        get { return m_buttonClose; }
    }

    /// <summary>
    /// Must be assigned before the panel or its close button can be clicked, because both handlers
    /// call it without a null check.
    /// </summary>
    public System.Func<bool> canResetBaseUnit { get; set; }

    /// <summary>
    /// Setting this installs two click handlers, one for the panel and one for its close button.
    /// Each resets only if canResetBaseUnit allows it, then hides the text panel and plays the
    /// deselect sound; the close button also requires the panel's own collider to exist and be
    /// enabled.
    /// </summary>
    public System.Action onResetBaseUnit
    {
        set
        {
            getEventListener(this).onClick = delegate(GameObject go)
            {
                if (canResetBaseUnit())
                {
                    value();
                    _baseTextPanel.SetActive(false);
                    SoundManager.Singleton.PlaySoundOneShot(MgSound.FUSION_BASE_DESELECT);
                }
            };

            m_buttonClose.onAction = delegate
            {
                if (collider && collider.enabled && canResetBaseUnit())
                {
                    value();
                    _baseTextPanel.SetActive(false);
                    SoundManager.Singleton.PlaySoundOneShot(MgSound.FUSION_BASE_DESELECT);
                }
            };
        }
    }

    public void setContent(UnitInstance baseUnit, System.Collections.Generic.List<UnitInstance> feederUnits)
    {
        m_baseUnit = baseUnit;

        UnitProcessor.EnhanceResult enhanceRes = UnitProcessor.GetEnhanceOutput(baseUnit, feederUnits);
        // Experience goes to a clone, so the base unit itself stays unchanged while the preview is
        // computed.
        UnitInstance upgradedUnit = baseUnit.Clone();
        upgradedUnit.AddExperience(enhanceRes.exp);

        _unitNameLabel.text = baseUnit.GetFullName();
        // A level gain shows the current level with the increment; for example, level 5 rising to
        // 7 gives the PLUS_LVL text with 5 and 2.
        var levelDif = upgradedUnit.Level - baseUnit.Level;
        if (levelDif > 0)
        {
            _newLvlLabel.applyLocalize(LocKey.FUSION_PLUS_LVL, baseUnit.Level, levelDif);
        }
        else
        {
            _newLvlLabel.applyLocalize(LocKey.FUSION_LVL, baseUnit.Level);
        }

        UIForm.ui_setActiveRec(_expProgressBar, true);
        UIForm.ui_setActiveRec(_expDeltaProgressBar, true);
        _expProgressBar.setValue(baseUnit.Experience01);

        _unitIcon.textureName = baseUnit.UnitData.Icon;
        _raceIcon.spriteName = UnitDataLocale.GetRaceSpriteName(baseUnit.UnitData);

        SetMetagameAbility();

        _oldHealthLabel.text = baseUnit.HealthWithPassiveBonus.ToString();
        _oldAttackLabel.text = baseUnit.AttackWithPassiveBonus.ToString();

        // With no units in the enhance result there is nothing to preview, so the bonus labels are
        // blanked and the delta bar is emptied.
        if (enhanceRes.units.Count != 0)
        {
            int newHealth = upgradedUnit.HealthWithPassiveBonus - baseUnit.HealthWithPassiveBonus;
            int newAttack = upgradedUnit.AttackWithPassiveBonus - baseUnit.AttackWithPassiveBonus;

            // Only positive gains are displayed, such as "+12"; a zero or negative change leaves
            // the label empty.
            _newHealthLabel.text = (newHealth <= 0) ? string.Empty : ("+" + newHealth);
            _newAttackLabel.text = (newAttack <= 0) ? string.Empty : ("+" + newAttack);

            int expDiffPercs = UnitProcessor.GetExpDifferenceInPercents(baseUnit, upgradedUnit);
            _expBonusLabel.applyLocalizeDefault(expDiffPercs);

            if ((expDiffPercs + baseUnit.ExperiencePerc) >= 100)
            {
                _expProgressBar.setValue(0);
            }

            // Integer division gives the whole levels gained, and the remainder gives the progress
            // into the next level. For example, 50% current plus 70% gained is 120, so lvlUps is
            // 1, nextLvlPerc is 20 and the delta bar shows 0.2; since 120 >= 100, the main bar was
            // already set to 0 above.
            var lvlUps = (expDiffPercs + baseUnit.ExperiencePerc) / 100;
            var nextLvlPerc = (expDiffPercs + baseUnit.ExperiencePerc) - lvlUps * 100;
            var nextLvlProgress = (float)nextLvlPerc / 100;
            _expDeltaProgressBar.setValue(nextLvlProgress);
        }
        else
        {
            _newHealthLabel.text = string.Empty;
            _newAttackLabel.text = string.Empty;
            _expBonusLabel.text = string.Empty;
            _expDeltaProgressBar.setValue(0);
        }

        _baseTextPanel.SetActive(false);
        applyTables();
    }

    public void SetMetagameAbility()
    {
        if (m_baseUnit != null && m_baseUnit.HasMetagameAbility)
        {
            UIForm.ui_setActiveRec(_passiveAbility, true);
            _passiveAbility.textureName = m_baseUnit.MetagameAbility.IconSmall;
        }
        else
        {
            UIForm.ui_setActiveRec(_passiveAbility, false);
        }
    }

    /// <summary>
    /// Runs every frame and hides the ability icon whenever there is no base unit or no metagame
    /// ability; this method never shows the icon.
    /// </summary>
    protected override void onLateUpdate()
    {
        if (m_baseUnit == null || !m_baseUnit.HasMetagameAbility)
        {
            UIForm.ui_setActiveRec(_passiveAbility, false);
        }
    }

    public void BeginAppearance(System.Action onStart = null, System.Action onComplete = null)
    {
        // The text panel stays hidden during the fade-in and is turned on in the tween's
        // completion callback, before onComplete runs.
        _baseTextPanel.SetActive(false);

        if (onStart != null)
        {
            onStart();
        }

        TgTween.ValueTo(
            this,
            "alpha",
            1.0f,
            GameParamStorage.uiParam.baseAppearanceAlphaDuration,
            GameParamStorage.uiParam.baseAppearanceAlphaDelay,
            false,
            GameParamStorage.uiParam.baseAppearanceAlphaCurve,
            null,
            null,
            () =>
            {
                _baseTextPanel.SetActive(true);
                if (onComplete != null)
                {
                    onComplete();
                }
            });
    }

    public void BeginDissapearance(System.Action onStart = null, System.Action onComplete = null)
    {
        // onStart runs synchronously, before the alpha tween starts.
        if (onStart != null)
        {
            onStart();
        }

        TgTween.ValueTo(
            this,
            "alpha",
            0.0f,
            GameParamStorage.uiParam.baseDisappearanceAlphaDuration,
            GameParamStorage.uiParam.baseDisappearanceAlphaDelay,
            false,
            GameParamStorage.uiParam.baseDisappearanceAlphaCurve,
            null,
            null,
            () =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            });
    }
}
