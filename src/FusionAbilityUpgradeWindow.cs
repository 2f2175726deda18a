/*
 * Shows the first ability whose level changed between two states of a unit, with the old version
 * beside the new one. show stores both units before it opens the window, and onWindowShow then
 * fills the labels and icons from them.
 */
using UnityEngine;

public class FusionAbilityUpgradeWindow : UIWindow
{
	[SerializeField] private UILabel _oldAbilityNameLabel;
	[SerializeField] private UISprite _oldAbilityIcon;
	[SerializeField] private UILabel _oldAbilityDescLabel;
	
	[SerializeField] private UILabel _newAbilityNameLabel;
	[SerializeField] private UISprite _newAbilityIcon;
	[SerializeField] private UILabel _newAbilityDescLabel;
	
	[SerializeField] private GameObject _okButton;
	
	private UnitInstance _beforeUnit;
	private UnitInstance _afterUnit;
	
	private void _onButtonClick(GameObject go)
	{
	}
	
	public void show(UnitInstance beforeUnit, UnitInstance afterUnit)
	{
		_beforeUnit = beforeUnit;
		_afterUnit = afterUnit;
		
		show( WindowMode.Animated );
	}

	protected override void onWindowShow()
	{
		// Compares the abilities in pairs by index, so both units must list their abilities in the
		// same order. beforeUnit needs at least as many abilities as afterUnit. Only the first
		// changed ability is shown. If none changed, the labels keep their earlier content.
		for(int i = 0; i < _afterUnit.Abilities.Count; ++i)
		{
			if(_beforeUnit.Abilities[i].Level != _afterUnit.Abilities[i].Level)
			{
				_oldAbilityNameLabel.text = AbilityDataLocale.GetColoredName(_beforeUnit.Abilities[i]);
				_oldAbilityDescLabel.text = AbilityDataLocale.GetColoredDesc(_beforeUnit.Abilities[i], _beforeUnit);
				_oldAbilityIcon.spriteName = _beforeUnit.Abilities[i].Icon;
				
				_newAbilityNameLabel.text = AbilityDataLocale.GetColoredName(_afterUnit.Abilities[i]);
				_newAbilityDescLabel.text = AbilityDataLocale.GetColoredDesc(_afterUnit.Abilities[i], _afterUnit);
				_newAbilityIcon.spriteName = _afterUnit.Abilities[i].Icon;
				break;
			}
		}
	}

	protected override void onAwake()
	{
		getEventListener(_okButton).onClick += _onButtonClick;
	}	
}
