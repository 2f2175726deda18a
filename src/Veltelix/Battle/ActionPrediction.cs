/*
 * Builds a forecast of what a unit's special ability will do, one entry per distinct kind of
 * action, giving the effect kind, how targets are picked, the positions hit and a predicted number
 * per target. Get walks the ability's Actions and then every AdditionalActions group, and asks
 * GetAbilityActionPrediction about each action. Actions that match on Type, Target and Side are
 * merged by summing their numbers. GetAbilityActionPrediction classifies the action, briefly takes
 * charged units out of the Actived state while AbilityTargets and AbilityProcessor run, and then
 * restores them. All working collections are static and reused, so the list Get returns is
 * overwritten by the next call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Veltelix.BattleLogic;
using UnityEngine;


namespace Veltelix.Battle
{
	/// <summary>
	/// One predicted outcome for an ability action, holding parallel per-target arrays.
	/// </summary>
	public class ActionPrediction
	{
		/// <summary>
		/// Declared as flags, but GetAbilityActionPrediction only ever assigns a single member.
		/// </summary>
		[Flags]
		public enum Type
		{
			None	= 0,
			Damage	= 1 << 0,
			Heal	= 1 << 1,
			Buff	= 1 << 2,
			Debuff	= 1 << 3,
		}

		[Flags]
		public enum Target
		{
			None	= 0,
			Defined	= 1 << 0,
			Random	= 1 << 1,
			AOE		= 1 << 2,
		}
			
		public Type actionType { get; set; }

		public Target actionTarget { get; set; }

		/// <summary>
		/// Length of Targets, Values and Bonuses; all three are sized from the same target count.
		/// </summary>
		public int NumberOfTargets { get; set; }

		/// <summary>
		/// Stays null when the caster is dead, and Get then drops the prediction.
		/// </summary>
		public UnitPos[] Targets { get; set; }

		public float[] Values { get; set; }

		public float[] Bonuses { get; set; }

		/// <summary>
		/// Treats actions as equal on Type, Target and Side alone, so actions that differ in any
		/// other field share one prediction. Hash example: Type 2, Target 3, Side 1 gives 2000 +
		/// 300 + 10 = 2310.
		/// </summary>
		private class AbilityActionComparerForPrediction : IEqualityComparer<AbilityAction>
		{
			public bool Equals(AbilityAction x, AbilityAction y)
			{
				return x.Type == y.Type && x.Target == y.Target && x.Side == y.Side;
			}

			public int GetHashCode(AbilityAction obj)
			{
				return ((int)obj.Type)*1000 + ((int)obj.Target)*100 + ((int)obj.Side)*10;
			}
		}

		/// <summary>
		/// Handed straight to callers, and cleared at the start of every Get, so results must be
		/// read before Get is called again.
		/// </summary>
		private static readonly List<ActionPrediction> localvar_predictionList = new List<ActionPrediction>(4);

		// key should contains Type + Target + Side
		private static readonly Dictionary<AbilityAction, ActionPrediction> localvar_predictionByActionTarget
			= new Dictionary<AbilityAction, ActionPrediction>(
				4,
				new AbilityActionComparerForPrediction()
			);

		// Optimization issue.
		private static readonly List<AbilityAction> localvar_actions = new List<AbilityAction>(1);

		/// <summary>
		/// Returns an empty list when the caster has no special ability. Otherwise returns one
		/// prediction per Type/Target/Side key, in dictionary enumeration order.
		/// </summary>
		public static List<ActionPrediction> Get(Unit caster, ReadOnlyCollection<ICell> allCells)
		{
			localvar_predictionList.Clear();
			localvar_predictionByActionTarget.Clear();

			var ability = caster.SpecialAbility;
			if (ability == null)
			{
				return localvar_predictionList;
			}

			foreach (var action in ability.AbilityData.Actions)
			{
				ActionPrediction actionPrediction = null;
				// The first action for a key is stored only if it yielded targets; a null or
				// targetless result is skipped and leaves the key free for a later action.
				if (!localvar_predictionByActionTarget.TryGetValue(action, out actionPrediction))
				{
					var abilityActionPrediction = GetAbilityActionPrediction(caster, allCells, action, ability.Level, ability.ResultModifier);
					if (abilityActionPrediction != null && abilityActionPrediction.Targets != null)
					{
						localvar_predictionByActionTarget[action] = abilityActionPrediction;
					}
				}
				else
				{
					// A later action with the same key is added element by element into the stored
					// Values and Bonuses, indexed over the new prediction's length.
					var abilityActionPrediction = GetAbilityActionPrediction(caster, allCells, action, ability.Level, ability.ResultModifier);
					if (abilityActionPrediction != null && abilityActionPrediction.Targets != null)
					{
						for (int i = 0; i < abilityActionPrediction.Values.Length; i++)
						{
							actionPrediction.Values[i] += abilityActionPrediction.Values[i];
							actionPrediction.Bonuses[i] += abilityActionPrediction.Bonuses[i];
						}
					}
				}
			}

			// Additional actions merge into the same keys as the main actions, so one key can
			// collect numbers from both.
			foreach (var addAction in ability.AbilityData.AdditionalActions)
			{
				foreach (var action in addAction.Actions)
				{
					ActionPrediction actionPrediction = null;
					if (!localvar_predictionByActionTarget.TryGetValue(action, out actionPrediction))
					{
						var abilityActionPrediction = GetAbilityActionPrediction(caster, allCells, action, ability.Level, ability.ResultModifier);
						if (abilityActionPrediction != null && abilityActionPrediction.Targets != null)
						{
							localvar_predictionByActionTarget[action] = abilityActionPrediction;
						}
					}
					else
					{
						var abilityActionPrediction = GetAbilityActionPrediction(caster, allCells, action, ability.Level, ability.ResultModifier);
						if (abilityActionPrediction != null && abilityActionPrediction.Targets != null)
						{
							for (int i = 0; i < abilityActionPrediction.Values.Length; i++)
							{
								actionPrediction.Values[i] += abilityActionPrediction.Values[i];
								actionPrediction.Bonuses[i] += abilityActionPrediction.Bonuses[i];
							}
						}
					}
				}
			}

			foreach (var kvp in localvar_predictionByActionTarget)
			{
				if (kvp.Value != null)
				{
					localvar_predictionList.Add(kvp.Value);
				}
			}

			return localvar_predictionList;
		}

		private static ActionPrediction GetAbilityActionPrediction(Unit caster, ReadOnlyCollection<ICell> allCells, AbilityAction action, int abilityLevel, float resultModifier)
		{
			// A damage action whose expression is "0" yields no prediction at all.
			if ( action.Type == ActionType.Damage && action.Expression == "0")
			{
				return null;	// HACK: temporary solution to avoid 0-damage abilities
			}

			var prediction = new ActionPrediction();

			switch (action.Type)
			{
				case ActionType.TrueDamage:
				case ActionType.Damage:
					prediction.actionType = Type.Damage;
					break;

				case ActionType.Heal:
					prediction.actionType = Type.Heal;
					break;

				case ActionType.ConditionAdd:
					// Conditions outside the two listed groups are logged and produce no
					// prediction.
					var condition = action.GetUnitConditionType();
					switch (condition)
					{
						case UnitCondition.Weakness:
						case UnitCondition.Poison:
						case UnitCondition.Curse:
						case UnitCondition.Stun:
						case UnitCondition.Ignite:
						case UnitCondition.Shock:
							prediction.actionType = Type.Debuff;
							break;

						case UnitCondition.Might:
						case UnitCondition.Regeneration:
						case UnitCondition.Shield:
						case UnitCondition.Provocation:
						case UnitCondition.Reflection:
							prediction.actionType = Type.Buff;
							break;

						default:
							Debug.LogError(String.Format("Case for {0} not implemented", condition));
							return null;
					}
					break;

				case ActionType.AttackBonus:
				case ActionType.HealthBonus:
					prediction.actionType = Type.Buff;
					break;

				// Glyph actions get type None, so they still collect targets but skip the value
				// calculation below.
				case ActionType.RemoveGlyph:
				case ActionType.AddGlyphMark:
					prediction.actionType = Type.None;
					break;

				default:
					Debug.LogError(String.Format("Case for {0} not implemented", action.Type));
					return null;
			}

			switch (action.Target)
			{
				case ActionTarget.DefaultAndLeft:
				case ActionTarget.DefaultAndRight:
				case ActionTarget.LeftAndRight:

				case ActionTarget.CellLeftAndCenter:
				case ActionTarget.CellRightAndCenter:

				case ActionTarget.All:
				case ActionTarget.AllCells:
				case ActionTarget.AllExceptCaster:
					prediction.actionTarget = Target.AOE;
					break;

				case ActionTarget.Left:
				case ActionTarget.Right:

				case ActionTarget.CellLeft:
				case ActionTarget.CellCenter:
				case ActionTarget.CellRight:

				case ActionTarget.Default:
				case ActionTarget.MinHealth:
				case ActionTarget.MaxHealth:
				case ActionTarget.Predefined:
					prediction.actionTarget = Target.Defined;
					break;

				case ActionTarget.Random:
				case ActionTarget.RandomCell:
				case ActionTarget.RandomExceptCaster:
					prediction.actionTarget = Target.Random;
					break;

				// An unknown target kind is logged but not rejected, and actionTarget stays None.
				default:
					Debug.LogError(String.Format("Case for {0} target not implemented", action.Target));
					break;
			}

			// AbilityTargets takes a collection of actions, so this single-element list is reused
			// to pass just this one.
			localvar_actions.Clear();
			localvar_actions.Add(action);

			// The early return for a dead caster leaves Targets null, and Get discards the result.
			if (caster.IsDead)
			{
				return prediction;
			}

			var casterUnit = caster;

			// Units that are Actived are set to NotAvailable for targeting and prediction. Every
			// return below this point sets them back to Actived, so any new exit path must restore
			// them too.
			var activeUnits = new List<IUnit>();
			foreach (var cell in allCells)
			{
				if (cell.IsEmpty)
					continue;

				if (cell.Unit.Charge != UnitChargeState.Actived)
				{
					continue;
				}

				activeUnits.Add(cell.Unit);
				cell.Unit.Charge = UnitChargeState.NotAvailable;
			}

			var actionsForUnit = AbilityTargets.Get(casterUnit, localvar_actions.AsReadOnly(), allCells, null);
			// Null is returned when AbilityTargets gives no entry, or an empty entry, for this
			// action.
			if (actionsForUnit == null|| !actionsForUnit.ContainsKey(action) || actionsForUnit[action].Count == 0)
			{
				foreach (var unit in activeUnits)
					unit.Charge = UnitChargeState.Actived;

				return null;
			}

			prediction.NumberOfTargets = actionsForUnit[action].Count;
			prediction.Targets = new UnitPos[prediction.NumberOfTargets];

			prediction.Values = new float[prediction.NumberOfTargets];
			prediction.Bonuses = new float[prediction.NumberOfTargets];

			for (int i = 0; i < prediction.Targets.Length; i++)
			{
				prediction.Targets[i] = actionsForUnit[action][i].Position;
			}

			if (prediction.actionType == ActionPrediction.Type.Damage ||
			    prediction.actionType == ActionPrediction.Type.Heal)
			{
				// With IgnoreCurse on, DecreaseDefence is switched off on every living unit while
				// ProcessActionsPrediction runs. It is then switched on again for every living
				// unit.
				if (BattleSettings.AbilityPrediction.IgnoreCurse)
				{
					// NOTE: hack for the fact that ProcessActionsPrediction use defence
					// NOTE: ProcessActionsPrediction use defence only if active debuffs
					foreach (var cell in allCells)
					{
						if (cell != null && cell.Unit != null && cell.Unit.IsDead == false)
						{
							cell.Unit.StatusManager.SetActive(DebuffType.DecreaseDefence, false);
						}
					}
				}

				var effect = AbilityProcessor.ProcessActionsPrediction(caster, actionsForUnit, abilityLevel, resultModifier, true);
				// The effect at position i writes to Values[i] and Bonuses[i].
				for (int i = 0; i < effect.EffectsForUnits.Count; i++)
				{
					var effectForUnit = effect.EffectsForUnits[i];
					if (prediction.actionType == ActionPrediction.Type.Damage)
					{
						// Value is total damage plus true damage plus the target's Defence, and
						// the Bonus subtracts that Defence. For example, damage 30, true damage 5
						// and Defence 10 give Value 45 and Bonus -10. Because the fresh array
						// starts at 0, Max keeps a negative total at 0.
						var normalDamage =	effectForUnit.Damage	 == null	? 0 : effectForUnit.Damage.Total;
						var trueDamage =	effectForUnit.TrueDamage == null	? 0 : effectForUnit.TrueDamage.Total;
						prediction.Values[i] = Mathf.Max(
							normalDamage + trueDamage + effectForUnit.Target.StatusManager.Defence,
							prediction.Values[i]);
						prediction.Bonuses[i] += -effectForUnit.Target.StatusManager.Defence;
					}
					else if (prediction.actionType == ActionPrediction.Type.Heal)
					{
						var value =	effectForUnit.Heal	 == null	? 0 : effectForUnit.Heal.Value;
						prediction.Values[i] = Mathf.Max(
							value,
							prediction.Values[i]);
					}
				}

				if (BattleSettings.AbilityPrediction.IgnoreCurse)
				{
					foreach (var cell in allCells)
					{
						if (cell != null && cell.Unit != null && cell.Unit.IsDead == false)
						{
							cell.Unit.StatusManager.SetActive(DebuffType.DecreaseDefence, true);
						}
					}
				}

				// An empty effect list turns a damage or heal prediction into null, after the
				// charge states are restored.
				if (effect.EffectsForUnits.Count == 0)
				{
					foreach (var unit in activeUnits)
						unit.Charge = UnitChargeState.Actived;

					return null;
				}
			}

			foreach (var unit in activeUnits)
				unit.Charge = UnitChargeState.Actived;

			return prediction;
		}
	}
}
