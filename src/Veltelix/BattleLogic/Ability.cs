/*
 * Serializable, protobuf-tagged data for one step of an ability: what kind of effect it is, which
 * side and target it hits, a formula string, a chance string, visual effects, an integer parameter
 * array read according to the action type, and a list of conditions gating it. The type-specific
 * getters give meaning to the parameter slots and throw ArgumentException when asked about an
 * action of the wrong type. Clone produces an independent copy, including the conditions.
 * AdditionAbilityAction pairs a delay with its own list of these actions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using ProtoBuf;

namespace Veltelix.BattleLogic
{
	[Serializable]
	[ProtoContract]
	public class AbilityAction
	{
		public const int MaxChance = 100;
		public const int MinChance = 0;

		[ProtoMember(1)]
		[SerializeField]
		private string m_expression = string.Empty;

		[ProtoMember(2)]
		[SerializeField]
		private string m_chance = MaxChance.ToString();

		[ProtoMember(3)]
		[SerializeField]
		private string m_effect = string.Empty;

		[SerializeField]
		[ProtoMember(4)]
		private EffectAnchorType m_effectAnchor;

		[ProtoMember(5)]
		[SerializeField]
		private string m_effectHit = string.Empty;

		[ProtoMember(6)]
		[SerializeField]
		private EffectAnchorType m_effectHitAnchor;

		[ProtoMember(7)]
		[SerializeField]
		private ActionType m_type;

		[ProtoMember(8)]
		[SerializeField]
		private ActionSide m_side = ActionSide.Enemy;

		[ProtoMember(9)]
		[SerializeField]
		private ActionTarget m_target;

		[ProtoMember(10)]
		[SerializeField]
		private bool m_lookAtTarget;

		[ProtoMember(11)]
		[SerializeField]
		private int[] m_parameters;

		[ProtoMember(13)]
		[SerializeField]
		private AbilityActionSpace m_space;

		[ProtoMember(14)]
		[SerializeField]
		private AbilityActionConditionList m_conditions = new AbilityActionConditionList();

		#region Public properties

		public ActionType Type { get { return m_type; } }
		public ActionSide Side { get { return m_side; } }
		public ActionTarget Target { get { return m_target; } }
		public bool LookAtTarget { get { return m_lookAtTarget; } }
		public string Expression { get { return m_expression; } }
		/// <summary>
		/// An empty or null stored chance reads as "100", so a blank entry means the action always
		/// fires.
		/// </summary>
		public string Chance { get { return !string.IsNullOrEmpty(m_chance) ? m_chance : MaxChance.ToString(); } }
		public string EffectAtk { get { return m_effect; } }
		public EffectAnchorType EffectAtkAnchor { get { return m_effectAnchor; } }
		public string EffectHit { get { return m_effectHit; } }
		public EffectAnchorType EffectHitAnchor { get { return m_effectHitAnchor; } }

		public AbilityActionConditionList Condition { get { return m_conditions; } }
		public AbilityActionSpace Space { get { return m_space; } }

		/// <summary>
		/// For ConditionAdd the parameter array holds the condition at index 0 and the duration at
		/// index 1; every other type reports a duration of 0.
		/// </summary>
		public int GetDuration()
		{
			if (Type == ActionType.ConditionAdd)
				return m_parameters[1];

			return 0;
		}

		/// <summary>
		/// Reads slot 0 as a UnitCondition, and only for ConditionAdd or ConditionRemove.
		/// </summary>
		public UnitCondition GetUnitConditionType()
		{
			if (Type != ActionType.ConditionAdd && Type != ActionType.ConditionRemove)
				throw new ArgumentException();

			return (UnitCondition)m_parameters[0];
		}

		public UnitRace GetRace()
		{
			if (Type != ActionType.RemoveGlyph)
				throw new ArgumentException();

			return (UnitRace)m_parameters[0];
		}

		public RaceFlag GetRaceFlag()
		{
			if (Type != ActionType.AddGlyphMark)
				throw new ArgumentException();

			return (RaceFlag)m_parameters[0];
		}

		/// <summary>
		/// The parameter array is copied element by element so the clone never shares it with the
		/// source; a null array stays null, and the condition list is cloned through its own Clone.
		/// </summary>
		public AbilityAction Clone()
		{
			var result = new AbilityAction();

			result.m_type = m_type;
			result.m_side = m_side;
			result.m_target = m_target;
			result.m_lookAtTarget = m_lookAtTarget;

			result.m_expression = m_expression;
			result.m_chance = m_chance;
			result.m_effect = m_effect;

			if (m_parameters != null)
			{
				result.m_parameters = new int[m_parameters.Length];
				for (int i = 0; i < m_parameters.Length; ++i)
				{
					result.m_parameters[i] = m_parameters[i];
				}
			}

			result.m_effectAnchor = m_effectAnchor;
			result.m_effectHit = m_effectHit;
			result.m_effectHitAnchor = m_effectHitAnchor;

			result.m_conditions = m_conditions.Clone();
			result.m_space = m_space;

			return result;
		}

		/// <summary>
		/// Each access builds a new instance, so repeated reads never return a shared object.
		/// </summary>
		public static AbilityAction Attack
		{
			get
			{
				var result = new AbilityAction();
				result.m_side = ActionSide.Enemy;
				result.m_expression = "[atk]";
				return result;
			}
		}

		public static AbilityAction Heal
		{
			get
			{
				var result = new AbilityAction();
				result.m_type = ActionType.Heal;
				result.m_expression = "[atk]";
				return result;
			}
		}

		public static AbilityAction AttackBonus
		{
			get
			{
				var result = new AbilityAction();
				result.m_type = ActionType.AttackBonus;
				result.m_side = ActionSide.Self;
				// The formula adds a flat 5 to the caster's attack bonus token.
				result.m_expression = "[atk^] + 5";
				return result;
			}
		}
		#endregion
	}

	[Serializable]
	[ProtoContract]
	public class AdditionAbilityAction
	{
		[SerializeField]
		[ProtoMember(1)]
		private float m_delay;

		/// <summary>
		/// OverwriteList makes protobuf-net replace the initializer's default Attack entry on
		/// deserialization instead of appending to it.
		/// </summary>
		[ProtoMember(2, OverwriteList = true)]
		[SerializeField]
		private List<AbilityAction> m_actions = new List<AbilityAction>() { AbilityAction.Attack };

		#region Public methods

		public float Delay { get { return m_delay; } }
		/// <summary>
		/// AsReadOnly wraps the live list, so callers can read the actions but not add or remove
		/// them.
		/// </summary>
		public ReadOnlyCollection<AbilityAction> Actions { get { return m_actions.AsReadOnly(); } }
		#endregion
	}
}
