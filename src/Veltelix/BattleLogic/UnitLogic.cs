/*
 * Holds one battle unit's live state: identity, side, cell, current health, the max-health and
 * attack parameters, its abilities and a status manager for buffs and debuffs. Heal, Damage and
 * Resurrect change health and then call a protected virtual hook. Damage first lets the status
 * manager's shield absorb part of the hit, then raises Killed or Wounded. Setting a bonus goes
 * through UnitParameter, whose change callback rescales current health.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using UnityEngine;

namespace Veltelix.BattleLogic
{
	public class UnitLogic : IUnit
	{
		#region Events

		/// <summary>
		/// Receives the unit and its new and previous cell; either cell may be null.
		/// </summary>
		public delegate void CellChangedEventHandler(UnitLogic unit, ICell currentCell, ICell previousCell);

		public event CellChangedEventHandler CellChanged
		{
			add
			{
				m_cellChanged += value;
			}
			remove
			{
				m_cellChanged -= value;
			}
		}

		public event UnitKilledEventHandler Killed
		{
			add
			{
				m_killed += value;
			}
			remove
			{
				m_killed -= value;
			}
		}

		public event UnitWoundedEventHandler Wounded
		{
			add
			{
				m_wounded += value;
			}
			remove
			{
				m_wounded -= value;
			}
		}

		public SetNextGlyphEventHandler SetNextGlyphEvent { get; set; }

		#endregion

		#region Props

		public UnitData UnitData { get { return m_unitData; } }
		public int Level { get { return m_level; } }
		public UnitSide Side { get { return m_side; } }
		public UnitVariation Variation { get { return m_variation; } }
		public int Health { get { return m_health; } }
		/// <summary>
		/// Divides by the raw parameter value, not the floored MaxHealth below; e.g. 30 of 120
		/// gives 0.25.
		/// </summary>
		public float NormalizedHealth { get { return m_health / (float)m_maxHealth.Value; } }
		
		public bool IsDead { get { return m_health == 0; } }

		public Ability AutoAbility { get { return m_autoAbility; } }
		public Ability SpecialAbility { get { return m_specialAbility; } }

		public ReadOnlyCollection<AbilityEffect> ReflectedEffects { get { return m_reflectedEffects.AsReadOnly(); } }

		public ReadOnlyCollection<PassiveAbility> PassiveAbilities { get { return m_passiveAbilities; } }

		public UnitStatusManager StatusManager { get { return m_statusManager; } }

		/// <summary>
		/// Never below 1, even if the parameter's value is lower.
		/// </summary>
		public int MaxHealth { get { return Math.Max(1, m_maxHealth.Value); } }
		public float MaxHealthBonus
		{
			get { return m_maxHealth.Bonus; }
			set
			{
				// The delta is truncated to int. Assigning Value clamps to the parameter's range
				// and, if the value changed, runs OnMaxHealthChanged, so health is rescaled before
				// OnHealthBonusChanged runs. E.g. base 100, health 50, bonus set to 20: Value
				// becomes 120, health becomes 60, and the hook gets 20. The hook gets the
				// requested delta even when clamping leaves Value unchanged.
				var dif = (int)(value - m_maxHealth.Bonus);
				m_maxHealth.Value = (int)(m_maxHealth.BaseValue + value);
				OnHealthBonusChanged(dif);
			}
		}

		public int Attack
		{
			get
			{
				// Adds the status manager's net buff/debuff amount and floors at 1; e.g. 10 with
				// IncreaseAttack 3 and DecreaseAttack 5 gives 8.
				int attack = m_attack.Value + m_statusManager.GetParameter(UnitParam.Attack);
				return Math.Max(1, attack);
			}
		}
		public int AttackBase { get { return m_attack.BaseValue; } }
		public float AttackBonus
		{
			get { return m_attack.Bonus; }
			set
			{
				// Same flow as MaxHealthBonus; OnAttackChanged does nothing, so only
				// OnAttackBonusChanged reacts.
				var dif = (int)(value - m_attack.Bonus);
				m_attack.Value = (int)(m_attack.BaseValue + value);
				OnAttackBonusChanged(dif);
			}
		}
		/// <summary>
		/// 1.0 until SetDamageMultipliers supplies an object, which then computes the factor for
		/// this unit on each read.
		/// </summary>
		public float DamageMultiplier { get { return m_damageMultipliers == null ? 1.0f : m_damageMultipliers.Get(this); } }

		public UnitChargeState Charge { get { return m_charge; } set { m_charge = value; } }

		/// <summary>
		/// Stored clamped to the range 0 to the ether-storm MaxDamageBonus.
		/// </summary>
		public float AutoAttackDamageBonus { get { return m_autoAttackDamageBonus; } set { m_autoAttackDamageBonus = Mathf.Clamp(value, 0, BattleSettings.EtherStorm.MaxDamageBonus); } }

		public ICell Cell
		{
			get { return m_cell; }
			set
			{
				// Reference comparison bypasses any overloaded equality; assigning the same cell
				// raises no event.
				if ((object)m_cell == (object)value)
					return;

				var prevCell = m_cell;
				m_cell = value;

				if (m_cellChanged != null)
					m_cellChanged(this, m_cell, prevCell);
			}
		}

		#endregion

		public UnitLogic(int id, int level, UnitVariation variation = UnitVariation.Common) :
			this(UnitInstance.CreateNotForCollection(id, level, variation, false, false))
		{
		}

		public UnitLogic(UnitInstance instance)
		{
			m_unitData = instance.UnitData;
			m_level = instance.Level;
			m_variation = instance.Variation;

			// Without unit data only the identity fields are set; parameters, abilities and the
			// status manager stay unset, and health keeps its initial 100.
			if (m_unitData == null)
				return;

			m_attack = new UnitParameter(instance.Attack, BattleLogicConst.MinAttack, BattleLogicConst.MaxAttack, OnAttackChanged);

			m_maxHealth = new UnitParameter(instance.Health, BattleLogicConst.MinMaxHealth, BattleLogicConst.MaxMaxHealth, OnMaxHealthChanged);
			// Health starts full, at the parameter's unclamped start value.
			m_health = m_maxHealth.Value;

			// Index 0 is the auto ability and index 1 the special one, so the instance must supply
			// at least two.
			m_autoAbility = instance.Abilities[0];
			m_specialAbility = instance.Abilities[1];
			m_passiveAbilities = instance.PassiveAbilities;

			m_statusManager = new UnitStatusManager(this);
		}
		
		/// <summary>
		/// Adds the amount capped at max health and returns the gain actually applied; e.g. health
		/// 80 of 100 healed by 30 becomes 100 and returns 20. A dead unit or a negative amount
		/// throws ArgumentException.
		/// </summary>
		public int Heal(HealInfo healInfo)
		{
			int value = healInfo.ValueInt;

			if (IsDead)
				throw new ArgumentException("unit is dead");

			if (value < 0)
				throw new ArgumentException("value less then zero");

			int newValue = m_health + value;

			if (newValue > m_maxHealth.Value)
				newValue = m_maxHealth.Value;

			var prevHealth = m_health;

			m_health = newValue;

			OnHeal(newValue - prevHealth, healInfo);

			return newValue - prevHealth;
		}

		public int Damage(Damage damageInfo)
		{
			int value = damageInfo.TotalInt;

			if (IsDead)
				throw new ArgumentException("unit is dead");

			if (value < 0)
				throw new ArgumentException("value less then zero");

			int absorbedDamage = 0;
			// The shield takes its share before health changes; absorbedDamage stays 0 when there
			// is no shield.
			m_statusManager.ProcessAbsorb(value, out absorbedDamage);

			// E.g. 40 damage with 15 absorbed lowers health by 25; the result is clamped at 0.
			int newHealth = m_health - value + absorbedDamage;
			
			if (newHealth < 0)
				newHealth = 0;

			var prevHealth = m_health;
			m_health = newHealth;
			
			if (IsDead)
			{
				// Killed handlers run before OnDeath clears the statuses; the no-op default
				// handler lets the event be invoked with no subscribers.
				m_killed(this, damageInfo);
				OnDeath(value - absorbedDamage, absorbedDamage, damageInfo);
			}
			else
			{
				// Wounded fires only when health crosses half from above to strictly below: with
				// max 100 (half 50), 60 to 40 fires, while 60 to 50 and 45 to 30 do not. Integer
				// division gives max 101 a half of 50.
				var halfMaxHp = this.MaxHealth / 2;

				if (prevHealth > halfMaxHp && m_health < halfMaxHp)
					m_wounded(this, damageInfo);

				OnDamage(value - absorbedDamage, absorbedDamage, damageInfo);
			}

			// Returns health actually lost, which is less than the incoming value when the shield
			// or the 0 floor cut it.
			return prevHealth - m_health;
		}

		public void SetDamageMultipliers(DamageMultipliers damageMultipliers)
		{
			m_damageMultipliers = damageMultipliers;
		}

		public void SetNextGlyph(UnitRace glyphRace)
		{
			if (SetNextGlyphEvent != null)
				SetNextGlyphEvent(this, glyphRace);
		}

		public bool HasCondition(UnitCondition condition)
		{
			return StatusManager.Has(condition);
		}

		/// <summary>
		/// Builds a fresh unit from the same id, level and variation; side, cell, statuses, bonuses
		/// and reflected effects are not carried over, and health is copied only on request.
		/// </summary>
		public UnitLogic MakeNew(bool saveHealth = false)
		{
			var logic = new UnitLogic(m_unitData.Id, m_level, m_variation);

			if(saveHealth)
				logic.m_health = m_health;

			return logic;
		}

		/// <summary>
		/// Health has no base value, so current health is returned; the other cases return the
		/// parameter's base without bonus or status changes.
		/// </summary>
		public int GetUnitParamBase(UnitParam unitParam)
		{
			switch (unitParam)
			{
			case UnitParam.Health:
				return m_health;
			case UnitParam.MaxHealth:
				return m_maxHealth.BaseValue;
			case UnitParam.Attack:
				return m_attack.BaseValue;
			default:
				throw new NotImplementedException(string.Format("Case for {0} not implemented", unitParam));
			}
		}

		public int GetUnitParam(UnitParam unitParam)
		{
			switch (unitParam)
			{
			case UnitParam.Health:
				return Health;
			case UnitParam.MaxHealth:
				return MaxHealth;
			case UnitParam.Attack:
				return Attack;
			}

			throw new NotImplementedException(string.Format("Case for {0} not implemented", unitParam));
		}

		public float GetUnitParamBonus(UnitParam unitParam)
		{
			switch (unitParam)
			{
			case UnitParam.MaxHealth:
				return m_maxHealth.Bonus;
			case UnitParam.Attack:
				return m_attack.Bonus;
			default:
				throw new NotImplementedException(string.Format("Case for {0} not implemented", unitParam));
			}
		}

		#region Private functions

		/// <summary>
		/// Level-scaled base from unit data: base plus one step per level above 1; e.g. base 100,
		/// step 10, level 3 gives 120.
		/// </summary>
		private int GetBaseParam(UnitParam unitParam)
		{
			switch (unitParam)
			{
			case UnitParam.MaxHealth:
			case UnitParam.Attack:
				return (int)(m_unitData.GetUnitBaseParam(unitParam) + m_unitData.GetUnitParamStep(unitParam) * (m_level - 1));
			default:
				throw new ArgumentException(String.Format("Case for {0} not implemented", unitParam));
			}
		}

		#endregion
		
		#region Private fields

		private readonly UnitData m_unitData;
		private readonly int m_level = 1;
		private int m_health = 100;
		private UnitParameter m_maxHealth;
		private UnitParameter m_attack;
		private float m_autoAttackDamageBonus;
		private DamageMultipliers m_damageMultipliers;
		private UnitChargeState m_charge;
		private UnitSide m_side;
		private UnitVariation m_variation = UnitVariation.Common;
		
		private Ability m_autoAbility;
		private Ability m_specialAbility;
		private List<AbilityEffect> m_reflectedEffects = new List<AbilityEffect>();
		private ReadOnlyCollection<PassiveAbility> m_passiveAbilities;

		private UnitStatusManager m_statusManager;

		private ICell m_cell;

		private event CellChangedEventHandler m_cellChanged;

		/// <summary>
		/// No-op handlers let Damage invoke these events without a null check.
		/// </summary>
		private event UnitKilledEventHandler m_killed = delegate {  };
		private event UnitWoundedEventHandler m_wounded = delegate {  };

		#endregion

		public void SetSide(UnitSide side)
		{
			m_side = side;
		}

		/// <summary>
		/// Воскрешает юнита с частью жизни
		/// </summary>
		/// <returns>True если удалось воскресить юнита</returns>
		public bool Resurrect()
		{
			if (!IsDead)
				return false;

			// A fraction of max health from game settings, rounded half up; e.g. max 150 at 0.33
			// gives (int)(49.5 + 0.5) = 50. A non-positive result fails, and the result is capped
			// at MaxHealth.
			var health = (int)(MaxHealth*GameParamStorage.btlResurrectionParam.healthAfterResurrection + 0.5f);

			if (health <= 0)
				return false;

			if (health > MaxHealth)
				health = MaxHealth;

			m_health = health;

			OnResurrection();

			return true;
		}

		/// <summary>
		/// Sets the cell without the identity check or the CellChanged event, and always returns
		/// true.
		/// </summary>
		public bool SetCell(ICell cell)
		{
			m_cell = cell;

			return true;
		}

		public void AddReflectedEffect(AbilityEffect effect) 
		{ 
			// Null effects are skipped; ReflectedEffects wraps this live list in a read-only view.
			if(effect != null) m_reflectedEffects.Add(effect);     
		}

		public void ClearReflectedEffects() 
		{
			m_reflectedEffects.Clear();     
		}

		#region Virtual functions

		protected virtual void OnHeal(int value, HealInfo healInfo)
		{
			
		}

		protected virtual void OnDamage(int value, int absorbed, Damage damageInfo)
		{
			
		}
		
		/// <summary>
		/// The base version clears all buffs and debuffs, so overrides must call it to keep that.
		/// </summary>
		protected virtual void OnDeath(int value, int absorbed, Damage damageInfo)
		{
			m_statusManager.OnUnitDeath();
		}

		protected virtual void OnResurrection()
		{

		}

		protected virtual void OnHealthBonusChanged(int delta)
		{
			
		}

		protected virtual void OnAttackBonusChanged(int delta)
		{

		}

		#endregion

		#region Event handlers

		void OnMaxHealthChanged(int currentValue, int previousValue)
		{
			// Keeps the health fraction when max health changes; e.g. 50 of 100 becomes 60 of 120.
			// Math.Round here rounds midpoints to even.
			m_health = (int) Math.Round(m_health/(float)previousValue*currentValue, 0);
		}

		void OnAttackChanged(int currentValue, int previousValue)
		{
		}

		#endregion

		public virtual void Dispose()
		{
			
		}
	}
}
