/*
 * Fills a boss briefing screen from a BossData that callers assign through the write-only bossData
 * setter before showing the window. On show it logs an error and stops if the boss has no armies.
 * Otherwise it builds a throwaway boss-variation unit instance from the boss unit's id and level,
 * then sets the portrait, the name, the active ability from ability slot 1 and the passive ability
 * from passive slot 0. Each of these sections is hidden, and its text cleared, when its source is
 * missing. The continue button only hides the window with animation.
 */
using UnityEngine;
using System;
using SharedTypes;


public class BossBriefingWindow : UIWindow
{
	#region Logging

	/// <summary>
	/// Shared per-type logger, used here only to report a boss with no armies.
	/// </summary>
	private static readonly Common.Logger.Logger _logger = Common.Logger.Logger.get(typeof(BossBriefingWindow));

	#endregion

	#region Inspector Fields

	[SerializeField]
	private UILabel _nameLabel;
	[SerializeField]
	private UILabel _descriptionLabel;
	[SerializeField]
	private UITexture _iconSprite;
	[SerializeField]
	private UISprite _activeAbilityIcon;
	[SerializeField]
	private UILabel _activeAbilityName;
	[SerializeField]
	private UILabel _activeAbilityDesc;
	[SerializeField]
	private UISprite _passiveAbilityIcon;
	[SerializeField]
	private UILabel _passiveAbilityName;
	[SerializeField]
	private UILabel _passiveAbilityDesc;
	[SerializeField]
	private GameObject _continueButton;

	#endregion

	#region Local Data

	/// <summary>
	/// Assigned only through bossData; onWindowShow reads it without a null check, so it must be
	/// set before the window is shown.
	/// </summary>
	private BossData _bossData;

	#endregion

	#region Public Properties

	public BossData bossData
	{
		set { _bossData = value; }
	}

	#endregion

	#region Functions

	protected override void onWindowShow()
	{
		// An empty Armies list ends the refresh early, so every label and icon keeps whatever the
		// previous show left in it.
		if (_bossData.Armies.Count == 0)
		{
			_logger.Error("No armies defined for the boss {0}", _bossData.Id);
			return;
		}

		BossData.Unit boss = _bossData.GetBossUnit();

		// Created with the boss variation and not added to the collection; it exists only to read
		// abilities and build colored descriptions. With no boss unit it stays null, and the
		// ability checks below then treat both abilities as absent.
		UnitInstance unitInstance = boss == null ? null : UnitInstance.CreateNotForCollection(boss.Id, boss.Level, Veltelix.BattleLogic.UnitVariation.Boss);

        if (_bossData.GetBossUnit() == null || string.IsNullOrEmpty(_bossData.GetBossUnit().Data.Icon))
        {
            UIForm.ui_setActiveRec(_iconSprite, false);
        }
        else
        {
            UIForm.ui_setActiveRec(_iconSprite, true);
            _iconSprite.textureName = _bossData.GetBossUnit().Data.Icon;
        }

		_nameLabel.text = _bossData.Name;

		// Slot 1 is treated as the active ability, so fewer than two abilities, a null entry, or
		// an id unknown to AbilityData hides the icon and description and blanks both texts.
		if (unitInstance == null || unitInstance.Abilities.Count < 2 || unitInstance.Abilities[1] == null || !AbilityData.Exist(unitInstance.Abilities[1].Id))
		{
			UIForm.ui_setActiveRec(_activeAbilityIcon, false);
			UIForm.ui_setActiveRec(_activeAbilityDesc, false);
			_activeAbilityDesc.text = string.Empty;
			_activeAbilityName.text = string.Empty;
		}
		else
		{
			UIForm.ui_setActiveRec(_activeAbilityIcon, true);
			UIForm.ui_setActiveRec(_activeAbilityDesc, true);
			Ability activeAbility = unitInstance.Abilities[1];
			_activeAbilityIcon.spriteName = activeAbility.Icon;
			_activeAbilityName.text = activeAbility.Name;
			_activeAbilityDesc.text = AbilityDataLocale.GetColoredDesc(activeAbility, unitInstance);
		}
		
		// Only the first passive ability is shown, and it is hidden under the same rules, checked
		// against PassiveAbilityData.
		if (unitInstance == null || unitInstance.PassiveAbilities.Count == 0 || unitInstance.PassiveAbilities[0] == null || !PassiveAbilityData.Exist(unitInstance.PassiveAbilities[0].Id))
		{
			UIForm.ui_setActiveRec(_passiveAbilityIcon, false);
			UIForm.ui_setActiveRec(_passiveAbilityDesc, false);
			_passiveAbilityName.text = string.Empty;
			_passiveAbilityDesc.text = string.Empty;
		}
		else
		{
			UIForm.ui_setActiveRec(_passiveAbilityIcon, true);
			UIForm.ui_setActiveRec(_passiveAbilityDesc, true);
			PassiveAbility passiveAbility = unitInstance.PassiveAbilities[0];
			_passiveAbilityIcon.spriteName = passiveAbility.Icon;
			_passiveAbilityName.text = passiveAbility.Name;
			_passiveAbilityDesc.text = PassiveAbilityDataLocale.GetColoredDesc(passiveAbility, unitInstance);
		}
	}

	protected override void onAwake()
	{
		// Continue only closes the window; no result is passed back to the caller.
		getEventListener(_continueButton).onClick += gameObject =>
		{
			hide(WindowMode.Animated);
		};
	}

	#endregion
}
