/*
 * Collects what one ability does to one target unit before anything is applied to it. The public
 * constructor sets a flat damage bonus from the caster's auto-attack bonus and the target's
 * defence, and it takes the caster's damage multiplier. Each AddAction call then adds to damage,
 * true damage, heal, stat bonuses or the buff and debuff lists, and records the action type.
 * ApplyBonuses must run after all actions, because it scales and offsets only the damage kinds
 * that were recorded. ReflectDamage can then move a share of that damage into a second instance
 * that points back at the caster. The list properties return the live internal lists.
 */
using System;
using System.Collections.Generic;

namespace Veltelix.BattleLogic
{
	public class AbilityEffectForUnit
	{
		//
		// Fields
		//
		private IUnit m_caster;

		private IUnit m_target;

		/// <summary>
		/// Elemental breakdown of ordinary damage; it stays null until the first Damage action, so
		/// the Damage property can return null.
		/// </summary>
		private Damage m_damage;

		/// <summary>
		/// Kept apart from m_damage so that ApplyBonuses and ReflectDamage treat the two kinds of
		/// damage separately; it is null until the first TrueDamage action.
		/// </summary>
		private Damage m_trueDamage;

		/// <summary>
		/// Null until the first Heal action; each later Heal adds to its Value.
		/// </summary>
		private HealInfo m_heal;

		private float m_healthBonus;

		private float m_attackBonus;

		private List<IBuff> m_addedBuffs = new List<IBuff> ();

		private List<BuffType> m_removedBuffs = new List<BuffType> ();

		private List<IDebuff> m_addedDebuffs = new List<IDebuff> ();

		private List<DebuffType> m_removedDebuffs = new List<DebuffType> ();

		/// <summary>
		/// Set by any Kill action and never cleared.
		/// </summary>
		private bool m_kill;

		private AbilityType m_abilityType;

		/// <summary>
		/// Flat amount that ApplyBonuses adds to the Normal element after the multiplier; it goes
		/// negative when target defence exceeds the auto-attack bonus.
		/// </summary>
		private int m_damageRawBonus;

		/// <summary>
		/// Defaults to 1, so effects made by the private constructor leave damage unscaled.
		/// </summary>
		private float m_damageMultiplier = 1f;

		/// <summary>
		/// Action types that AddAction completed; ApplyBonuses and ReflectDamage read this set
		/// instead of testing the damage fields for null.
		/// </summary>
		private HashSet<ActionType> m_evaluatedActions = new HashSet<ActionType> ();

		//
		// Constructors
		//
		public AbilityEffectForUnit (IUnit caster, IUnit target, AbilityType abilityType)
		{
			this.m_caster = caster;
			this.m_target = target;
			this.m_abilityType = abilityType;
			// Only auto attacks get the caster bonus; adding 0.5 before the int cast rounds halves
			// up for positive values, e.g. AttackBase 40 × 0.25 = 10.5 → 11.
			if (this.m_abilityType == AbilityType.Auto) {
				this.m_damageRawBonus += (int)(caster.AttackBase * caster.AutoAttackDamageBonus + 0.5f);
			}
			// Defence lowers the flat bonus, so a bonus of 11 against defence 15 leaves -4.
			this.m_damageRawBonus += -target.StatusManager.Defence;
			this.m_damageMultiplier = caster.DamageMultiplier;
		}

		/// <summary>
		/// Called by ReflectDamage with caster and target swapped; it skips the bonus setup, so the
		/// raw bonus is 0, the multiplier is 1 and the ability type is the enum default.
		/// </summary>
		private AbilityEffectForUnit (IUnit caster, IUnit target)
		{
			this.m_caster = caster;
			this.m_target = target;
		}

		//
		// Properties
		//
		public IUnit Target {
			get {
				return this.m_target;
			}
		}

		public Damage Damage {
			get {
				return this.m_damage;
			}
		}

		public Damage TrueDamage {
			get {
				return this.m_trueDamage;
			}
		}

		public HealInfo Heal {
			get {
				return this.m_heal;
			}
		}

		public float HealthBonus {
			get {
				return this.m_healthBonus;
			}
		}

		public float AttackBonus {
			get {
				return this.m_attackBonus;
			}
		}

		public IList<IBuff> AddedBuffs {
			get {
				return this.m_addedBuffs;
			}
		}

		public IList<BuffType> RemovedBuffs {
			get {
				return this.m_removedBuffs;
			}
		}

		public IList<IDebuff> AddedDebuffs {
			get {
				return this.m_addedDebuffs;
			}
		}

		public IList<DebuffType> RemovedDebuffs {
			get {
				return this.m_removedDebuffs;
			}
		}

		public bool Kill {
			get {
				return this.m_kill;
			}
		}

		//
		// Methods
		//
		public bool AddAction (AbilityAction action, AbilityType abilityType, int abilityLevel, float resultModifier)
		{
			// Throws instead of adding effects to a dead target. The method returns true when it
			// folds in and records the action, and false for glyph actions, which it leaves alone.
			if (this.m_target.IsDead) {
				throw new ArgumentException ("Unit is dead");
			}
			UnitElement casterElement = this.m_caster.UnitData.Element;
			UnitElement targetElement = this.m_target.UnitData.Element;
			switch (action.Type) {
				case ActionType.Damage:
				{
					// The elemental multiplier is the table modifier for this pairing, raised by
					// the caster's elemental bonus only when the table's percentage for the
					// pairing isn't 100.
					float damageMultiplierPre = UnitElementTable.GetDamageModifier (casterElement, targetElement);
					if (UnitElementTable.GetDamageInPercents (casterElement, targetElement) != 100) {
						damageMultiplierPre += this.m_caster.UnitData.ElementalDamageBonus;
					}
					float result = AbilityExpression.GetResult (action.Expression, this.m_caster, this.m_target, abilityLevel, resultModifier);
					if (this.m_damage == null) {
						this.m_damage = new Damage (this.m_caster, this.m_target, abilityType);
					}
					Damage damage = this.m_damage;
					UnitElement index = UnitElement.Normal;
					// The unscaled result always goes to Normal, and the element share below holds
					// only the extra. E.g. result 100, modifier 1.5 and bonus 0.1 give Normal 100
					// plus 60 on the caster's element.
					damage [index] += result;
					// Switches in UnitElementTable decide, per ability type, whether elemental
					// scaling applies; when a switch is off, only the unscaled Normal amount is
					// added.
					if (UnitElementTable.AutoAttack && abilityType == AbilityType.Auto || ((UnitElementTable.SpecialAttack && abilityType == AbilityType.Special) || (UnitElementTable.PassiveAbility && abilityType == AbilityType.Passive))) {
						Damage elementalDamage = this.m_damage;
						index = casterElement;
						elementalDamage [index] += result * damageMultiplierPre - result;
					}
					break;
				}
				case ActionType.Heal:
				{
					if (this.m_heal == null) {
						this.m_heal = new HealInfo (this.m_caster, this.m_target, abilityType);
					}
					HealInfo heal = this.m_heal;
					heal.Value += AbilityExpression.GetResult (action.Expression, this.m_caster, this.m_target, abilityLevel, resultModifier);
					break;
				}
				case ActionType.HealthBonus:
				{
					// HealthBonus and AttackBonus add up across repeated actions of the same type.
					this.m_healthBonus += AbilityExpression.GetResult (action.Expression, this.m_caster, this.m_target, abilityLevel, resultModifier);
					break;
				}
				case ActionType.AttackBonus:
				{
					this.m_attackBonus += AbilityExpression.GetResult (action.Expression, this.m_caster, this.m_target, abilityLevel, resultModifier);
					break;
				}
				case ActionType.Kill:
				{
					this.m_kill = true;
					break;
				}
				case ActionType.TrueDamage:
				{
					// Same elemental computation as ordinary damage, but it goes into the separate
					// true-damage accumulator.
					float damageMultiplierPre2 = UnitElementTable.GetDamageModifier (casterElement, targetElement);
					if (UnitElementTable.GetDamageInPercents (casterElement, targetElement) != 100) {
						damageMultiplierPre2 += this.m_caster.UnitData.ElementalDamageBonus;
					}
					float result2 = AbilityExpression.GetResult (action.Expression, this.m_caster, this.m_target, abilityLevel, resultModifier);
					if (this.m_trueDamage == null) {
						this.m_trueDamage = new Damage (this.m_caster, this.m_target, abilityType);
					}
					Damage trueDamage = this.m_trueDamage;
					UnitElement trueIndex = UnitElement.Normal;
					trueDamage [trueIndex] += result2;
					if (UnitElementTable.AutoAttack && abilityType == AbilityType.Auto || ((UnitElementTable.SpecialAttack && abilityType == AbilityType.Special) || (UnitElementTable.PassiveAbility && abilityType == AbilityType.Passive))) {
						Damage elementalTrueDamage = this.m_trueDamage;
						trueIndex = casterElement;
						elementalTrueDamage [trueIndex] += result2 * damageMultiplierPre2 - result2;
					}
					break;
				}
				case ActionType.ConditionAdd:
				{
					// Buff and debuff objects are only queued in the lists here; nothing touches
					// the target yet.
					this.AddCondition (action, abilityLevel, resultModifier);
					break;
				}
				case ActionType.ConditionRemove:
				{
					this.RemoveCondition (action, abilityLevel);
					break;
				}
				// Glyph actions return before the type is recorded, so they count for neither
				// ApplyBonuses nor ReflectDamage.
				case ActionType.RemoveGlyph:
				{
					return false;
				}
				case ActionType.AddGlyphMark:
				{
					return false;
				}
				default:
				{
					// Any action type not listed throws, naming the caster to help trace the data.
					throw new NotImplementedException (string.Format ("Case for {0} not implemented, Caster Name: {1}", action.Type, this.m_caster.UnitData.Name));
				}
			}
			// The type is recorded only after success, and the HashSet keeps it once however often
			// the action repeats.
			this.m_evaluatedActions.Add (action.Type);
			return true;
		}

		public void ApplyBonuses ()
		{
			// The multiplier comes first and the raw bonus second, so the flat bonus is not
			// scaled: 100 × 1.2 + (-4) = 116. Calling again would scale and offset once more, so
			// call it once after all actions.
			if (this.m_evaluatedActions.Contains (ActionType.Damage)) {
				this.m_damage.Multiply (this.m_damageMultiplier);
				Damage damage = this.m_damage;
				damage [UnitElement.Normal] += (float)this.m_damageRawBonus;
				// A negative result, as from high defence, is clamped by multiplying the whole
				// Damage by 0 rather than only fixing Normal.
				if (this.m_damage.Total < 0f) {
					this.m_damage.Multiply (0f);
				}
			}
			// True damage gets the same multiplier and the same flat bonus, so target defence
			// lowers it too.
			if (this.m_evaluatedActions.Contains (ActionType.TrueDamage)) {
				this.m_trueDamage.Multiply (this.m_damageMultiplier);
				Damage trueDamage = this.m_trueDamage;
				trueDamage [UnitElement.Normal] += (float)this.m_damageRawBonus;
				if (this.m_trueDamage.Total < 0f) {
					this.m_trueDamage.Multiply (0f);
				}
			}
		}

		/// <summary>
		/// Builds a new effect from the target back to the caster; it returns null only when the
		/// overload below declines.
		/// </summary>
		public AbilityEffectForUnit ReflectDamage (float perc)
		{
			AbilityEffectForUnit abilityEffectForUnit = new AbilityEffectForUnit (this.m_target, this.m_caster);
			if (this.ReflectDamage (perc, abilityEffectForUnit)) {
				return abilityEffectForUnit;
			}
			return null;
		}

		public bool ReflectDamage (float perc, AbilityEffectForUnit reflectedEffect)
		{
			// Declines only when true damage was recorded without ordinary damage; otherwise it
			// goes on and returns true, even when neither damage kind exists.
			if (!this.m_evaluatedActions.Contains (ActionType.Damage) && this.m_evaluatedActions.Contains (ActionType.TrueDamage)) {
				return false;
			}
			if (this.m_damage != null) {
				// Keeps (100 − perc)% and moves the integer amount lost. A total of 100 at perc 30
				// becomes 70, and the reflected effect gets 30 on Normal, whatever elements made
				// up the original.
				int damagePrev = this.m_damage.TotalInt;
				this.m_damage.Multiply ((100f - perc) / 100f);
				// Reusing an existing accumulator lets several reflections into the same reflected
				// effect add up.
				if (reflectedEffect.m_damage == null) {
					reflectedEffect.m_damage = new Damage (this.m_target, this.m_caster, this.m_abilityType);
				}
				Damage reflectedDamage = reflectedEffect.m_damage;
				reflectedDamage [UnitElement.Normal] += (float)(damagePrev - this.m_damage.TotalInt);
			}
			if (this.m_trueDamage != null) {
				// True damage is split the same way into the reflected effect's true-damage
				// accumulator.
				int damagePrev2 = this.m_trueDamage.TotalInt;
				this.m_trueDamage.Multiply ((100f - perc) / 100f);
				if (reflectedEffect.m_trueDamage == null) {
					reflectedEffect.m_trueDamage = new Damage (this.m_target, this.m_caster, this.m_abilityType);
				}
				Damage reflectedTrueDamage = reflectedEffect.m_trueDamage;
				reflectedTrueDamage [UnitElement.Normal] += (float)(damagePrev2 - this.m_trueDamage.TotalInt);
			}
			return true;
		}

		private void AddCondition (AbilityAction action, int abilityLevel, float resultModifier)
		{
			UnitCondition condition = action.GetUnitConditionType ();
			int duration = action.GetDuration ();
			// Power is the expression result rounded half up; an extra true argument goes to
			// GetResult here, unlike the other actions.
			int power = (int)(0.5f + AbilityExpression.GetResult (action.Expression, this.m_caster, this.m_target, abilityLevel, resultModifier, true));
			// Might, Weakness, Shield, Curse, Provocation and Reflection get duration + 1;
			// Regeneration, Poison, Ignite, Shock and Stun get the duration as given.
			switch (condition) {
			case UnitCondition.Might:
				this.m_addedBuffs.Add (new IncreaseAttack (power, duration + 1));
				break;
			case UnitCondition.Weakness:
				this.m_addedDebuffs.Add (new DecreaseAttack (power, duration + 1));
				break;
			case UnitCondition.Regeneration:
				this.m_addedBuffs.Add (new HealOverTime (power, duration));
				break;
			case UnitCondition.Poison:
				this.m_addedDebuffs.Add (new Poison (power, duration));
				break;
			case UnitCondition.Ignite:
				this.m_addedDebuffs.Add (new Ignite (power, duration));
				break;
			case UnitCondition.Shock:
				this.m_addedDebuffs.Add (new Shock (power, duration));
				break;
			case UnitCondition.Shield:
				this.m_addedBuffs.Add (new AbsorbShield (power, duration + 1));
				break;
			case UnitCondition.Curse:
				this.m_addedDebuffs.Add (new DecreaseDefence (power, duration + 1));
				break;
			case UnitCondition.Provocation:
				// Provocation and Stun take no power; Stun takes the target's side instead.
				this.m_addedBuffs.Add (new Provocation (duration + 1));
				break;
			case UnitCondition.Stun:
				this.m_addedDebuffs.Add (new Stun (duration, this.m_target.Side));
				break;
			case UnitCondition.Reflection:
				this.m_addedBuffs.Add (new Reflection (power, duration + 1));
				break;
			default:
				throw new NotImplementedException (string.Format ("Case for {0} not implemented, Unit Name: {1}", condition, this.m_caster.UnitData.Name));
			}
		}

		private void RemoveCondition (AbilityAction action, int abilityLevel)
		{
			// Records only the buff or debuff type to strip; each call appends, so the same type
			// can appear twice.
			UnitCondition condition = action.GetUnitConditionType ();
			switch (condition) {
			case UnitCondition.Might:
				this.m_removedBuffs.Add (BuffType.IncreaseAttack);
				break;
			case UnitCondition.Weakness:
				this.m_removedDebuffs.Add (DebuffType.DecreaseAttack);
				break;
			case UnitCondition.Regeneration:
				this.m_removedBuffs.Add (BuffType.HealOverTime);
				break;
			case UnitCondition.Provocation:
				this.m_removedBuffs.Add (BuffType.Provocation);
				break;
			case UnitCondition.Poison:
				this.m_removedDebuffs.Add (DebuffType.Poison);
				break;
			case UnitCondition.Ignite:
				this.m_removedDebuffs.Add (DebuffType.Ignite);
				break;
			case UnitCondition.Shock:
				this.m_removedDebuffs.Add (DebuffType.Shock);
				break;
			case UnitCondition.Shield:
				this.m_removedBuffs.Add (BuffType.AbsorbShield);
				break;
			case UnitCondition.Curse:
				this.m_removedDebuffs.Add (DebuffType.DecreaseDefence);
				break;
			case UnitCondition.Stun:
				this.m_removedDebuffs.Add (DebuffType.Stun);
				break;
			case UnitCondition.Reflection:
				this.m_removedBuffs.Add (BuffType.Reflection);
				break;
			default:
				throw new NotImplementedException (string.Format ("Case for {0} not implemented", condition));
			}
		}
	}
}
