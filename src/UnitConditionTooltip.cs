/*
 * Fills and shows a tooltip for a unit condition or status effect. The public SetContent overloads
 * evaluate an ability's description argument expressions, round them to whole numbers and pass
 * them as strings to a private SetContent that sets the name, description and icon.
 * SetStateContent instead builds text for a buff or debuff from its own value. Each call records
 * whether the background should be active, and onWindowShow applies that, so content must be set
 * before the window is shown.
 */
using Veltelix.BattleLogic;
using Veltelix.Common;
using UnityEngine;

public class UnitConditionTooltip : UIWindow
{
	[SerializeField] private UILabel _conditionName;
	[SerializeField] private UILabel _conditionDesc;
	[SerializeField] private UISprite _conditionIcon;
	[SerializeField] private GameObject _background;

	/// <summary>
	/// Both templates take a status key: the name goes through TextStorage.GetText with the key as
	/// argument, while the description key is formatted first and then parsed with the value.
	/// </summary>
	private static string StatusTextNameTemplate = "battle_status_{0}_name";
	private static string StatusTextDescTemplate = "battle_status_{0}_desc";

	protected override void onAwake()
	{
		// backgroundCollider is inherited from the base window, and this handler makes every click
		// on it close the tooltip with animation.
		getEventListener(backgroundCollider).onClick += _onClick;
	}

	private void _onClick(GameObject go)
	{
		hide(WindowMode.Animated);
	}

	public void SetContent(UnitCondition condition, UnitInstance ui, Ability ability)
	{
		var argsConditions = ability.AbilityData.DescriptionArgsCondition;
		var args = new string[argsConditions.Count];
		for(int i = 0; i < argsConditions.Count; i++)
		{
			// Adding 0.5 and then truncating rounds non-negative results half up, so 12.5 gives 13
			// and 12.4 gives 12. Negative results round toward zero after the shift, so -1.7 gives
			// -1.
			int param = (int)(AbilityExpression.GetResult(argsConditions[i], ui,
				ability.Level, ability.ResultModifier) + 0.5f);
			args[i] = param.ToString();
		}
		SetContent(condition, args, true);
	}
	/// <summary>
	/// Same as the UnitInstance overload, but evaluated against a battle unit that is passed as
	/// both unit arguments of GetResult.
	/// </summary>
	public void SetContent(UnitCondition condition, Veltelix.Battle.Unit unit, Ability ability)
	{
		var argsConditions = ability.AbilityData.DescriptionArgsCondition;
		var args = new string[argsConditions.Count];
		for (int i = 0; i < argsConditions.Count; i++)
		{
			int param = (int)(AbilityExpression.GetResult(argsConditions[i], unit,
				unit, ability.Level, ability.ResultModifier, false) + 0.5f);
			args[i] = param.ToString();
		}
		SetContent(condition, args, true);
	}

	/// <summary>
	/// Passive abilities are evaluated from level and modifier alone, and the background stays off
	/// unless the caller asks for it.
	/// </summary>
	public void SetContent(UnitCondition condition, PassiveAbility ability, bool activeBackground = false)
	{
		var argsConditions = ability.AbilityData.DescriptionArgsCondition;
		var args = new string[argsConditions.Count];
		for (int i = 0; i < argsConditions.Count; i++)
		{
			var result = AbilityExpression.GetResult(argsConditions[i], ability.Level, ability.ResultModifier);
			int param = (int)(result + 0.5f);
			args[i] = param.ToString();
		}
		SetContent(condition, args, activeBackground);
	}


	private void SetContent(UnitCondition condition, string[] argsArray, bool activeBackground)
	{
		_conditionName.text = UnitConditionText.GetNameText(condition);
		_conditionDesc.text = UnitConditionText.GetDescText(condition, argsArray);
		
		_conditionIcon.spriteName = _getIcon(condition);
		// Stored, not applied; only onWindowShow toggles the background.
		m_activeBackground = activeBackground;
	}

	public bool SetStateContent(IBuff buff)
	{
		switch(buff.Type)
		{
			case BuffType.IncreaseAttack:
				// The as cast assumes Type matches the concrete class; on a mismatch it yields
				// null and reading Value throws.
				int valueAttack = (buff as IncreaseAttack).Value;
				_conditionName.text = TextStorage.GetText(StatusTextNameTemplate, new string[] { "might" });
				_conditionDesc.text = TextStorage.ParseAndFormat(string.Format(StatusTextDescTemplate, "might"), new object[] { valueAttack });
				_conditionIcon.spriteName = _getIcon(UnitCondition.Might);
				break;
			case BuffType.HealOverTime:
				int valueAHeal= (buff as HealOverTime).Value;
				_conditionName.text = TextStorage.GetText(StatusTextNameTemplate, new string[] { "regeneration" });
				_conditionDesc.text = TextStorage.ParseAndFormat(string.Format(StatusTextDescTemplate, "regeneration"), new object[] { valueAHeal });
				_conditionIcon.spriteName = _getIcon(UnitCondition.Regeneration);
				break;
			case BuffType.AbsorbShield:
				int valueAbsorbShield = (buff as AbsorbShield).Value;
				_conditionName.text = TextStorage.GetText(StatusTextNameTemplate, new string[] { "absorbShield" });
				_conditionDesc.text = TextStorage.ParseAndFormat(string.Format(StatusTextDescTemplate, "absorbShield"), new object[] { valueAbsorbShield });
				_conditionIcon.spriteName = _getIcon(UnitCondition.Shield);
				break;
			default:
				// An unhandled buff type logs a warning and returns false, leaving the labels and
				// the background flag as they were.
				Debug.LogWarning(string.Format("Case for {0} not implemented", buff.Type));
				return false;
		}
		m_activeBackground = true; //always true for statuses
		return true;
	}

	public bool SetStateContent(IDebuff debuff)
	{
		switch (debuff.Type)
		{
			case DebuffType.DecreaseAttack:
				int valueWeakness = (debuff as DecreaseAttack).Value;
				_conditionName.text = TextStorage.GetText(StatusTextNameTemplate, new string[] { "weakness" });
				_conditionDesc.text = TextStorage.ParseAndFormat(string.Format(StatusTextDescTemplate, "weakness"), new object[] { valueWeakness });
				_conditionIcon.spriteName = _getIcon(UnitCondition.Weakness);
				break;
			case DebuffType.DecreaseDefence:
				int valueWound = (debuff as DecreaseDefence).Value;
				_conditionName.text = TextStorage.GetText(StatusTextNameTemplate, new string[] { "wound" });
				_conditionDesc.text = TextStorage.ParseAndFormat(string.Format(StatusTextDescTemplate, "wound"), new object[] { valueWound });
				// Defence loss is shown with wound text and the Curse icon, which maps to the
				// wound sprite.
				_conditionIcon.spriteName = _getIcon(UnitCondition.Curse);
				break;
			default:
				// Unlike the buff overload, an unknown debuff returns false silently.
				return false;
		}
		m_activeBackground = true; //always true for statuses
		return true;
	}

	protected override void onWindowShow()
	{
		ui_setActiveRec(_background, m_activeBackground);
	}
	
	private static string _getIcon(UnitCondition condition)
	{
		switch(condition)
		{
			case UnitCondition.Might:
				return GameParamStorage.uiParam.statusMightIcon;
			case UnitCondition.Regeneration:
				return GameParamStorage.uiParam.statusRegenerationIcon;
			case UnitCondition.Weakness:
				return GameParamStorage.uiParam.statusWeaknessIcon;
			case UnitCondition.Curse:
				return GameParamStorage.uiParam.statusWoundIcon;
			case UnitCondition.Poison:
				return GameParamStorage.uiParam.statusPoisonIcon;
			case UnitCondition.Ignite:
				return GameParamStorage.uiParam.statusIgniteIcon;
			case UnitCondition.Shock:
				return GameParamStorage.uiParam.statusShockIcon;
			case UnitCondition.Shield:
				return GameParamStorage.uiParam.statusAbsorbShieldIcon;
			case UnitCondition.Provocation:
				return GameParamStorage.uiParam.statusProvokeIcon;
		}
		// A condition without a case gets an empty sprite name.
		return string.Empty;
	}

	private bool m_activeBackground;
}
