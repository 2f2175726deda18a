/*
 * Fills a unit info panel from a UnitInstance: level, race, rarity, class and frame icons, and the
 * passive ability icon. It also fades the whole form in or out through alpha. showTooltip and
 * hideTooltip share the _isVisible flag, so each one acts only when visibility actually changes
 * and repeated calls are ignored. setFusionExp writes a number into the experience label.
 */
using System;
using System.Collections.Generic;

using Veltelix.Battle;

using UnityEngine;
using Extensions;

public class UnitWidget : UIForm {
    [SerializeField]
    UILabel               _levelLabel;
    [SerializeField]
    UISprite              _rarityIcon;
    [SerializeField]
    UISprite              _raceIcon;
    [SerializeField]
    List<UISprite>        _formIcons;
    [SerializeField]
    UITexture             _passiveAbilityIcon;
    [SerializeField]
    UISprite              _classIcon;
    [SerializeField]
    UISprite              _frameIcon;

    [SerializeField]
    UILabel               _expLabel;
    [SerializeField]
    GameObject            _baseExpObject;

    [SerializeField]
    string                _tankCommonSprite;
    [SerializeField]
    string                _tankUncommonSprite;
    [SerializeField]
    string                _tankRareSprite;
    [SerializeField]
    string                _tankHighRareSprite;
    [SerializeField]
    string                _tankLegendarySprite;
    [SerializeField]
    string                _fighterCommonSprite;
    [SerializeField]
    string                _fighterUncommonSprite;
    [SerializeField]
    string                _fighterRareSprite;
    [SerializeField]
    string                _fighterHighRareSprite;
    [SerializeField]
    string                _fighterLegendarySprite;

    public enum FusionBonusExpType {
        SameType,
        Vital,
        Kinet,
        Chaot,
        None
    }

    bool                  _isVisible = false;

    public void hideTooltip(bool immediate) {
        if(!_isVisible)
            return;
        _isVisible = false;
        // An immediate hide first stops any iTween running on this object, so a fade-in still in
        // progress cannot raise alpha again after it is set to zero.
        if(immediate) {
            if(this.gameObject)
                iTween.Stop(this.gameObject);
            alpha = 0.0f;
        }
        else if(this.gameObject)
            iTween.ValueTo(this.gameObject, iTween.Hash("from", alpha, "to", 0.0f, "time", 0.3f, "easetype", iTween.EaseType.easeOutSine, "onupdate", (Action<object>)(v=>alpha=(float)v)));
    }

    public void showTooltip(bool immediate) {
        if(_isVisible)
            return;
        _isVisible = true;
        if(immediate)
            alpha = 1.0f;
        else if(this.gameObject)
            iTween.ValueTo(this.gameObject, iTween.Hash("from", alpha, "to", 1.0f, "time", 0.3f, "easetype", iTween.EaseType.easeOutSine, "onupdate", (Action<object>)(v=>alpha=(float)v)));
    }

    public void setContent(UnitInstance unitInstance) {
        // The level, race and rarity widgets are null-checked, but the frame, class and ability
        // icons are used without a check.
        if( _levelLabel != null ) _levelLabel.text = unitInstance.Level.ToString();

        string race = UnitDataLocale.GetRaceSpriteName(unitInstance.UnitData);
        if(_raceIcon != null) {
            // A null or empty race sprite name hides the race icon through ui_setActiveRec instead
            // of showing a blank sprite.
            if(string.IsNullOrEmpty(race))
                UIForm.ui_setActiveRec(_raceIcon, false);
            else {
                UIForm.ui_setActiveRec(_raceIcon, true);
                _raceIcon.spriteName = race;
            }
        }

        if( _rarityIcon != null) _rarityIcon.spriteName = UnitDataLocale.GetRaritySpriteName(unitInstance.UnitData);

        // Frame and class sprites come from per-rarity icon sets. Each set supplies its atlas and
        // a sprite name for the unit's Rarity.
        _frameIcon.atlas = GameParamStorage.uiParamRarityIcons.arenaTooltipFrame.atlas;
        _frameIcon.spriteName = GameParamStorage.uiParamRarityIcons.arenaTooltipFrame.getSpriteName(unitInstance.UnitData.Rarity);

        // Only Fighter and Tank are handled. Any other class leaves the class icon's atlas and
        // sprite as they were, though MakePixelPerfect still resizes it.
        switch(unitInstance.UnitData.Class) {
        case UnitClass.Fighter:
            _classIcon.atlas = GameParamStorage.uiParamRarityIcons.arenaTooltipFighter.atlas;
            _classIcon.spriteName = GameParamStorage.uiParamRarityIcons.arenaTooltipFighter.getSpriteName(unitInstance.UnitData.Rarity);
            break;
        case UnitClass.Tank:
            _classIcon.atlas = GameParamStorage.uiParamRarityIcons.arenaTooltipTank.atlas;
            _classIcon.spriteName = GameParamStorage.uiParamRarityIcons.arenaTooltipTank.getSpriteName(unitInstance.UnitData.Rarity);
            break;
        }
        _classIcon.MakePixelPerfect();

        // Without a metagame ability the icon is hidden and its texture name is left unchanged.
        if(unitInstance.HasMetagameAbility)
        {
            ui_setActiveRec(_passiveAbilityIcon, true);
            _passiveAbilityIcon.textureName = unitInstance.MetagameAbility.IconSmall;
        } else
        {
            ui_setActiveRec(_passiveAbilityIcon, false);
        }
    }


    public void setFusionExp(int newExp) {
        // newExp is passed as the argument for the label's localized text.
        _expLabel.applyLocalize(0, newExp);
    }
}
