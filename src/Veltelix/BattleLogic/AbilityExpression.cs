/*
 * Turns ability formula strings into numbers by replacing each bracketed token such as "[atk]"
 * with text supplied by the caster, the target, the ability level or GameParamStorage, then
 * evaluating the resulting arithmetic with StringCalculator and multiplying by a modifier. Token
 * strings are kept in parallel arrays paired by index with UnitParam, UnitCondition and UnitType
 * values. The static constructor checks those pairs and derives the target and removal tokens by
 * inserting "--" after the opening bracket. The three public GetResult overloads differ only in
 * which resolver delegate they hand to the shared evaluator. The IsValid overloads put "1" in
 * place of known tokens so a formula can be checked with no units present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Veltelix.Common;
using UnityEngine;

namespace Veltelix.BattleLogic
{
	public class AbilityExpression
    {
		public const string ThisAbilityLevel = "[this_lvl]";
		public const string CasterCharge = "[charge]";
		public const string TargetCharge = "[--charge]";

		/// <summary>
		/// Inserted at index 1, so "[atk]" becomes "[--atk]", the same token read from the target.
		/// </summary>
		static readonly string m_targetParamsMark = "--";
		public static readonly string[] m_targetParams = null;
		/// <summary>
		/// Index i of m_casterParams names the value of m_unitParams[i]; both arrays must keep the
		/// same order.
		/// </summary>
		public static readonly string[] m_casterParams = new string[] { "[atk]", "[hp]", "[maxhp]" };
		public static readonly UnitParam[] m_unitParams = new UnitParam[] { UnitParam.Attack, UnitParam.Health, UnitParam.MaxHealth };

		public static readonly string[] m_casterParamBonuses = new string[] { "[atk^]", "[maxhp^]" };
		public static readonly UnitParam[] m_unitParamBonuses = new UnitParam[] { UnitParam.Attack, UnitParam.MaxHealth };

		static readonly string m_removeConditionMark = "--";
		public static readonly string[] m_removeCondition = null;
		/// <summary>
		/// Paired by index with m_conditions, so for example "[absorb]" means Shield and "[wound]"
		/// means Curse.
		/// </summary>
		public static readonly string[] m_addCondition = new string[]
		{
			"[might]",
			"[weakness]",
			"[regen]",
			"[poison]",
			"[ignite]",
			"[shock]",
			"[absorb]",

			"[wound]",
			"[provoke]",
		};
		public static readonly UnitCondition[] m_conditions = new UnitCondition[] 
		{
			UnitCondition.Might,
			UnitCondition.Weakness,
			UnitCondition.Regeneration,
			UnitCondition.Poison,
			UnitCondition.Ignite,
			UnitCondition.Shock,
			UnitCondition.Shield,

			UnitCondition.Curse,
			UnitCondition.Provocation,
		};

		static readonly string m_unitTypeMark = "--";
		public static readonly string[] m_targetTypes = null;
		public static readonly string[] m_casterTypes = new string[]
		{
			"[armor]",
			"[assassin]",
			"[aviak]",
			"[bear]",
			"[beholder]",
			"[cerberus]",
			"[demon]",
			"[dragon]",
			"[elemental]",
			"[giant]",
			"[ifrit]",
			"[kobold]",
			"[macaco]",
			"[manticore]",
			"[mantis]",
			"[marten]",

			"[mermaid]",
			"[ogr]",
			"[racoon]",
			"[swamper]",
			"[tank]",
			"[tron]",
			"[velos]",
			"[witch]",
			"[wizard]",
			"[wolf]",
			"[yaga]",
		};
		/// <summary>
		/// Paired by index with m_casterTypes; reordering one without the other silently swaps
		/// meanings.
		/// </summary>
		public static readonly UnitType[] m_unitTypes = new UnitType[]
		{
			UnitType.Armor,
			UnitType.Assassin,
			UnitType.Aviak,
			UnitType.Bear,
			UnitType.Beholder,
			UnitType.Cerberus,
			UnitType.Demon,
			UnitType.Dragon,
			UnitType.Elemental,
			UnitType.Giant,
			UnitType.Ifrit,
			UnitType.Kobold,
			UnitType.Macaco,
			UnitType.Manticore,
			UnitType.Mantis,
			UnitType.Marten,

			UnitType.Mermaid,
			UnitType.Ogr,
			UnitType.Racoon,
			UnitType.Swamper,
			UnitType.Tank,
			UnitType.Tron,
			UnitType.Velos,
			UnitType.Witch,
			UnitType.Wizard,
			UnitType.Wolf,
			UnitType.Yaga,
		};

		/// <summary>
		/// The token list offered to editors, filled by the static constructor.
		/// </summary>
		public static readonly string[] EditorParams = null;

		/// <summary>
		/// Any length mismatch throws here, which makes the whole type fail to initialise rather
		/// than mis-map tokens later.
		/// </summary>
		static AbilityExpression()
		{
			if (m_unitParams.Length != m_casterParams.Length)
				throw new ArgumentException("ActionParam: Different count of keys and values (unitParams)");

			m_targetParams = new string[m_casterParams.Length];
			for (int i = 0; i < m_casterParams.Length; ++i)
				m_targetParams[i] = m_casterParams[i].Insert(1, m_targetParamsMark);

			if (m_unitParamBonuses.Length != m_casterParamBonuses.Length)
				throw new ArgumentException ("ActionParam: Different count of keys and values (unitParamBonuses)");

			if (m_conditions.Length != m_addCondition.Length)
				throw new ArgumentException ("ActionParam: Different count of keys and values (conditions)");

			m_removeCondition = new string[m_addCondition.Length];
			for (int i = 0; i < m_addCondition.Length; ++i)
				m_removeCondition[i] = m_addCondition[i].Insert(1, m_removeConditionMark);

			if (m_unitTypes.Length != m_casterTypes.Length)
				throw new ArgumentException ("ActionParam: Different count of keys and values (unitTypes)");

			m_targetTypes = new string[m_casterTypes.Length];
			for (int i = 0; i < m_casterTypes.Length; ++i)
				m_targetTypes[i] = m_casterTypes[i].Insert(1, m_unitTypeMark);

			// Empty strings mark group breaks between unit params, bonuses, conditions, and the
			// charge and level tokens; target, removal and unit type tokens are not listed.
			var editorParams = new List<string>();
			editorParams.Add(string.Empty);
			editorParams.AddRange(m_casterParams);
			editorParams.Add(string.Empty);
			editorParams.AddRange(m_casterParamBonuses);
			editorParams.Add(string.Empty);
			editorParams.AddRange(m_addCondition);
			editorParams.Add(string.Empty);
			editorParams.Add(CasterCharge);
			editorParams.Add(ThisAbilityLevel);
			EditorParams = editorParams.ToArray();
		}

		#region Public methods
		/// <summary>
		/// Resolves caster and target tokens; useBaseParameters switches unit stats from current
		/// values to base values.
		/// </summary>
		public static float GetResult(string expression, IUnit caster, IUnit target, int abilityLevel, float resultModifier, bool useBaseParameters = false)
		{
			return GetResult(expression, abilityLevel, resultModifier, parameter => GetParmeterValue (parameter, caster, target, useBaseParameters));
		}
		/// <summary>
		/// Resolves tokens against one unit; bonus tokens read as 0, and target, condition and
		/// charge tokens fall through to the global parameters or to an empty string.
		/// </summary>
		public static float GetResult(string expression, UnitInstance unit, int abilityLevel, float resultModifier)
		{
			return GetResult(expression, abilityLevel, resultModifier, parameter => GetParmeterValue (parameter, unit));
		}
		/// <summary>
		/// Needs no unit: only the level token and global parameters resolve, and any other token
		/// logs an error and contributes nothing.
		/// </summary>
		public static float GetResult(string expression, int abilityLevel, float resultModifier)
		{
			return GetResult(expression, abilityLevel, resultModifier,
				parameter =>
				{
					if (parameter == ThisAbilityLevel)
						return abilityLevel.ToString();

					float value = 0f;
					if (GameParamStorage.expressionParam.TryGetValue(parameter, out value))
						return value.ToString();
					
					Debug.LogError("Incorrect param in the expression: " + parameter);
					return string.Empty;
				});
		}
		#endregion

		/// <summary>
		/// Null or empty formulas yield 0, and a negative level is logged and treated as 0.
		/// </summary>
		static float GetResult(string expression, int abilityLevel, float resultModifier, Func<string, string> getParameterValue)
		{
			if (string.IsNullOrEmpty(expression))
				return 0f;

			if (abilityLevel < 0)
			{
				Debug.LogError("Ability Level less then zero");
				abilityLevel = 0;
			}

			// Characters outside brackets are copied to valueBuilder; a '[' redirects copying into
			// parameterBuilder until ']' closes the token, whose resolved value is appended
			// instead, so characters after a '[' with no closing ']' never reach the evaluated
			// text. With a caster attack bonus of 3, "[atk^] + 5" becomes "3 + 5".
			var parameterBuilder = new StringBuilder();
			var valueBuilder = new StringBuilder();
			var builder = valueBuilder;
			foreach (var ch in expression)
			{
				if (ch == '[')
					builder = parameterBuilder;

				builder.Append(ch);

				if (ch == ']')
				{
					var parameter = parameterBuilder.ToString();
					var value = string.Empty;

					if (parameter == ThisAbilityLevel)
					{
						value = abilityLevel.ToString();
					}
					else
					{
						value = getParameterValue(parameter);
					}
					// A fresh builder per token keeps the previous token's text out of the next
					// lookup.
					parameterBuilder = new StringBuilder();

					valueBuilder.Append(value);
					builder = valueBuilder;
				}
			}

			expression = valueBuilder.ToString();
			// A formula that fails validation after substitution, for example because a token
			// resolved to an empty string, logs a warning and yields 0.
			if (!StringCalculator.IsValid(expression))
			{
				Debug.LogWarning("Expression not valid: " + StringCalculator.LastError);
				return 0;
			}

			var result = (float)StringCalculator.Evaluate(expression);
			// The modifier scales the finished value, so "3 + 5" with a modifier of 1.5 gives 12.
			result *= resultModifier;
			return result;
		}

		/// <summary>
		/// Checks stats, then bonuses, then unit types, then global parameters; a type token yields
		/// "1" only when it matches the unit's type, and anything unresolved becomes an empty
		/// string.
		/// </summary>
		static string GetParmeterValue(string parameter, UnitInstance unit)
		{
			for (int i = 0; i < m_unitParams.Length; ++i)
			{
				if (parameter == m_casterParams[i])
					return unit.GetUnitParam(m_unitParams[i]) .ToString();
			}

			for (int i = 0; i < m_casterParamBonuses.Length; ++i)
			{
				if (parameter == m_casterParamBonuses[i])
					return "0";
			}

			for (int i = 0; i < m_casterTypes.Length; ++i)
			{
				if (parameter == m_casterTypes[i])
					return ((unit.UnitData.Type == m_unitTypes[i]) ? "1" : "0");
			}

			float value = 0f;
			if (GameParamStorage.expressionParam.TryGetValue(parameter, out value))
				return value.ToString();

			return string.Empty;
		}

		/// <summary>
		/// Tries the token groups in order and returns on the first match; plain tokens read the
		/// caster, "--" tokens read the target.
		/// </summary>
		static string GetParmeterValue(string parameter, IUnit caster, IUnit target, bool useBaseParameters = false)
		{
			for (int i = 0; i < m_unitParams.Length; ++i)
			{
				if (parameter == m_casterParams[i])
				{
					if(useBaseParameters)
						return caster.GetUnitParamBase(m_unitParams[i]).ToString();
					else
						return caster.GetUnitParam(m_unitParams[i]).ToString();
				}
				else if (parameter == m_targetParams[i])
				{
					if(useBaseParameters)
						return target.GetUnitParamBase(m_unitParams[i]).ToString ();
					else
						return target.GetUnitParam(m_unitParams[i]).ToString();
				}
            }

			for (int i = 0; i < m_unitParamBonuses.Length; ++i)
			{
				if (parameter == m_casterParamBonuses[i])
				{
					var bonus = caster.GetUnitParamBonus(m_unitParamBonuses[i]);
					// A negative bonus such as -3 is written as "0-3", so the substituted text
					// starts with a digit rather than a minus sign.
					return (bonus >= 0) ? bonus.ToString() : "0" + bonus.ToString();
				}
			}

			// Condition tokens give "1" or "0"; the plain form checks the caster and the "--" form
			// checks the target.
			for (int i = 0; i < m_conditions.Length; ++i)
			{
				if (parameter == m_addCondition[i])
					return caster.HasCondition(m_conditions[i]) ? "1" : "0";
				
				if (parameter == m_removeCondition[i])
					return target.HasCondition(m_conditions[i]) ? "1" : "0";
			}

			for (int i = 0; i < m_casterTypes.Length; ++i)
			{
				if (parameter == m_casterTypes[i])
					return ((caster.UnitData.Type == m_unitTypes[i]) ? "1" : "0");

				if (parameter == m_targetTypes[i])
					return ((target.UnitData.Type == m_unitTypes[i]) ? "1" : "0");
			}

			// Charge reads as "1" for any state other than NotAvailable.
			if (parameter == CasterCharge)
				return (caster.Charge == UnitChargeState.NotAvailable) ? "0" : "1";
			
			if (parameter == TargetCharge)
				return (target.Charge == UnitChargeState.NotAvailable) ? "0" : "1";
			

			// Tokens matching no unit group fall back to global parameters, otherwise to an empty
			// string.
			float value = 0f;
			if (GameParamStorage.expressionParam.TryGetValue(parameter, out value))
				return value.ToString();

			return string.Empty;
		}

		/// <summary>
		/// Single-unit check: only stat, unit type, charge and level tokens are replaced with "1"
		/// before global parameters are substituted, so bonus, condition and target tokens are left
		/// in the text that StringCalculator validates.
		/// </summary>
		public static bool IsValid(string expression)
		{
			if (!StringCalculator.IsParamsValid(expression))
				return false;

			for (int i = 0; i < m_unitParams.Length; ++i)
				expression = expression.Replace(m_casterParams[i], "1");

			for (int i = 0; i < m_unitTypes.Length; ++i)
				expression = expression.Replace(m_casterTypes[i], "1");

			expression = expression.Replace(CasterCharge, "1");
			expression = expression.Replace(TargetCharge, "1");
			expression = expression.Replace(ThisAbilityLevel, "1");
			expression = GameParamStorage.expressionParam.ReplaceParams(expression);
			return StringCalculator.IsValid(expression);
		}

		/// <summary>
		/// Kill, RemoveGlyph and AddGlyphMark need no formula and pass only with an empty string;
		/// other listed types go through full token substitution, and unlisted types log an error
		/// and fail.
		/// </summary>
		public static bool IsValid(string expression, ActionType type)
		{
			switch (type)
			{
				case ActionType.Damage:
				case ActionType.Heal:
				case ActionType.AttackBonus:
				case ActionType.HealthBonus:

				case ActionType.ConditionAdd:
				case ActionType.ConditionRemove:
				case ActionType.TrueDamage:
				break;

				case ActionType.Kill:
				case ActionType.RemoveGlyph:
				case ActionType.AddGlyphMark:
				return (expression == string.Empty);
				
				default:
				Debug.LogError(string.Format("Case for {0} not implemented", type));
				return false;
			}

			if (!StringCalculator.IsParamsValid(expression))
				return false;

			// Every caster and target token, including bonuses and conditions, is replaced with
			// "1" so only the arithmetic structure is validated.
			for (int i = 0; i < m_unitParams.Length; ++i)
			{
				expression = expression.Replace(m_casterParams[i], "1");
				expression = expression.Replace(m_targetParams[i], "1");
			}

			for (int i = 0; i < m_unitParamBonuses.Length; ++i)
				expression = expression.Replace(m_casterParamBonuses[i], "1");

			for (int i = 0; i < m_conditions.Length; ++i)
			{
				expression = expression.Replace(m_addCondition[i], "1");
				expression = expression.Replace(m_removeCondition[i], "1");
			}

			for (int i = 0; i < m_unitTypes.Length; ++i)
			{
				expression = expression.Replace(m_casterTypes[i], "1");
				expression = expression.Replace(m_targetTypes[i], "1");
			}

			expression = expression.Replace(CasterCharge, "1");
			expression = expression.Replace(TargetCharge, "1");
			expression = expression.Replace(ThisAbilityLevel, "1");
			expression = GameParamStorage.expressionParam.ReplaceParams(expression);
			return StringCalculator.IsValid(expression);
		}
    }
}
