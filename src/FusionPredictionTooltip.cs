/*
 * Fills the base unit's fusion preview, comparing the unit before and after. It shows health and
 * attack with positive gains only, the level change, and the experience gained as a percentage,
 * with current and predicted progress bars.
 */
using UnityEngine;
using Extensions;

public class FusionPredictionTooltip : UIForm {

	[SerializeField]
	private UILabel	_nameLabel;

	[SerializeField]
	private UILabel	_levelLabel;
	
	[SerializeField]
	private UILabel	_hpLabel;
	
	[SerializeField]
	private UILabel	_hpDeltaLabel;
	
	[SerializeField]
	private UILabel	_attackLabel;

	[SerializeField]
	private UILabel _attackDeltaLabel;

	[SerializeField]
	private UILabel _expLabel;

	[SerializeField]
	private UISlicedProgressBar _expProgressBar;

	[SerializeField]
	private UISlicedProgressBar _expPredictionProgressBar;

	[SerializeField]
	private UISprite _raceIcon;

	static readonly int LOC_KEY_NO_UPGRADE = 1;
	static readonly int LOC_KEY_UPGRADE;

	public void setContent(UnitInstance baseBefore, UnitInstance baseAfter)
	{
		_nameLabel.text = baseAfter.UnitData.Name.ToUpper();
		_hpLabel.text = baseBefore.HealthWithPassiveBonus.ToString();
		_attackLabel.text = baseBefore.AttackWithPassiveBonus.ToString();

		int deltaHp = baseAfter.HealthWithPassiveBonus - baseBefore.HealthWithPassiveBonus;
		int deltaAttack = baseAfter.AttackWithPassiveBonus - baseBefore.AttackWithPassiveBonus;

		// Zero or negative changes leave the delta label empty.
		_hpDeltaLabel.text = deltaHp <= 0 ? string.Empty : ("+" + deltaHp);
		_attackDeltaLabel.text = deltaAttack <= 0 ? string.Empty : ("+" + deltaAttack);

		int deltaExp = UnitProcessor.GetExpDifferenceInPercents(baseBefore, baseAfter);

		_expLabel.applyLocalizeDefault(deltaExp.ToString());
		int deltaLevel = baseAfter.Level - baseBefore.Level;
		if (deltaLevel > 0) 
		{
			// Localization variant 1 shows the current level and the levels gained. Variant 0
			// shows the level alone.
			_levelLabel.applyLocalize(1, baseBefore.Level, deltaLevel);
		}
		else
		{
			_levelLabel.applyLocalize(0, baseBefore.Level);
		}

		// The current-progress bar is hidden once the total passes 100 percent, meaning a level-up
		// wraps the bar.
		if (deltaExp + baseBefore.ExperiencePerc > 100)
			ui_setActiveRec(_expProgressBar, false);
		else ui_setActiveRec(_expProgressBar, true);

		// The predicted bar shows the remainder after whole levels. For example, 50 percent plus
		// 70 gives 120, which is one level and a fill of 0.2.
		int levelsGain = (deltaExp + baseBefore.ExperiencePerc) / 100;
		float newExpCoef = (deltaExp + baseBefore.ExperiencePerc - levelsGain * 100) / 100.0f;

		_expPredictionProgressBar.setValue(newExpCoef);
		_expProgressBar.setValue(baseBefore.Experience01);

		Gui.IconsAdjuster.setUnitRaceIcon(_raceIcon, baseAfter);
		applyAligners();
	}
}
