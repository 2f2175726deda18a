/*
 * Tooltip window that shows one passive ability's icon, name and condition-linked description, and
 * closes on a background click or the back button. SetContent fills it before it is shown. A
 * condition link opens UnitConditionTooltip for that condition, and a broken ability also shows
 * its corrupted overlay.
 */
using Veltelix.BattleLogic;
using Veltelix.Common;
using UnityEngine;

public class PassiveAbilityTooltip : UIWindow {
    [SerializeField] 
    private UITexture _abilityIcon;

    [SerializeField]
    private UISprite _abilityIconCorrupted;
    
    [SerializeField] 
    private UILabel _abilityName;
    
    [SerializeField]
    private UILabelHyperLinker _abilityDesc;

    private static string StatusTextNameTemplate = "battle_status_{0}_name";
    private static string StatusTextDescTemplate = "battle_status_{0}_desc";

    protected override void onAwake() {
        getEventListener(backgroundCollider).onClick += _onClick;
        // The back button reuses _onClick, passing this window's gameObject, because the handler
        // ignores its argument and only hides.
        bindInputEvent(InputEvent.ButtonBack, () => {
            _onClick(gameObject);
        });
    }

    private void _onClick(GameObject go) {
        hide();
    }

    /// <summary>
    /// Only the corrupted overlay is toggled here, never the main icon. The description is built
    /// with GetColoredDesc's second argument true, and condition links pass false as
    /// UnitConditionTooltip.SetContent's third argument.
    /// </summary>
    public void SetContent(PassiveAbility passiveAbility) {
        _abilityIcon.textureName = passiveAbility.Icon;
        _abilityName.text = passiveAbility.Name;
        _abilityDesc.label.text = UnitConditionText.SetConditionTags(_abilityDesc, PassiveAbilityDataLocale.GetColoredDesc(passiveAbility, true), condition => {
            EoUIRoot.get<UnitConditionTooltip>().SetContent(condition, passiveAbility, false);
            EoUIRoot.get<UnitConditionTooltip>().show(UIWindow.WindowMode.Animated);
        });
        if (passiveAbility.Broken) {
            UIForm.ui_setActiveRec(_abilityIconCorrupted, true);
            _abilityIconCorrupted.spriteName = passiveAbility.IconCorrupted;
        } else {
            UIForm.ui_setActiveRec(_abilityIconCorrupted, false);
        }
    }
}
