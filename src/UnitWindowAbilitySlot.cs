/*
 * Shows one ability of a unit in the Unit Window. Each set overload stores the unit and one
 * ability, either active or passive, clearing the other. It fills whichever icon, name and
 * description widgets are assigned, using a separate icon size for each kind. A click on the
 * collider object raises onPress with the slot itself, so the owner can read which ability and
 * unit were pressed.
 */
using UnityEngine;

/// <summary>
/// Control reflecting state of ability within the particular unit widget within Unit Window. 
/// Also responds to press events requesting/so initiating hieroglyph selection.
/// </summary>
public class UnitWindowAbilitySlot : UIForm
{
    [SerializeField] private UISprite _icon;
    [SerializeField] private GameObject _colliderObject;
    [SerializeField] private UILabel _nameLabel;
    [SerializeField] private UILabel _descLabel;

    /// <summary>
    /// Icon sizes for active and passive abilities, both Medium unless changed in the inspector.
    /// </summary>
    [SerializeField] Gui.IconsAdjuster.IconSize m_activeIconSize = Gui.IconsAdjuster.IconSize.Medium;
    [SerializeField] Gui.IconsAdjuster.IconSize m_passiveIconSize = Gui.IconsAdjuster.IconSize.Medium;

    public Ability activeAbility { get; private set; }
    public PassiveAbility passiveAbility { get; private set; }
    public UnitInstance unitInstance { get; private set; }

    /// <summary>
    /// Called when the player presses the button. The window should show the hieroglyph selection window.
    /// </summary>
    public System.Action<UnitWindowAbilitySlot> onPress;

    public void set(Ability ability, UnitInstance unit)
    {
        unitInstance = unit;
        activeAbility = ability;
        // Clearing the passive ability leaves one of the two properties non-null, so a listener
        // can tell which kind this slot holds.
        passiveAbility = null;

        if (_icon != null)
        {
            _icon.spriteName = activeAbility.Icon;
            Gui.IconsAdjuster.setAbil(_icon, m_activeIconSize);
        }

        if (_nameLabel != null)
        {
            _nameLabel.text = AbilityDataLocale.GetColoredName(activeAbility);
        }

        if (_descLabel != null)
        {
            _descLabel.text = AbilityDataLocale.GetColoredDesc(activeAbility, unit);
        }
    }

    public void set(PassiveAbility ability, UnitInstance unit)
    {
        unitInstance = unit;
        // The active ability is cleared for the same reason as in the other overload.
        activeAbility = null;
        passiveAbility = ability;

        if (_icon != null)
        {
            _icon.spriteName = passiveAbility.Icon;
            Gui.IconsAdjuster.setAbil(_icon, m_passiveIconSize);
        }

        if (_nameLabel != null)
        {
            _nameLabel.text = PassiveAbilityDataLocale.GetColoredName(passiveAbility);
        }

        if (_descLabel != null)
        {
            _descLabel.text = PassiveAbilityDataLocale.GetColoredDesc(passiveAbility, unit);
        }
    }

    protected override void onAwake()
    {
        // With no collider object no click handler is attached, so onPress never fires.
        if (_colliderObject != null)
        {
            getEventListener(_colliderObject).onClick += delegate(GameObject go)
            {
                // Clicks are ignored while nothing is subscribed.
                if (onPress != null)
                {
                    onPress(this);
                }
            };
        }
    }
}
