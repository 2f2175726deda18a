/*
 * Fronts one unit's buff and debuff managers. It forwards queries, ticks and removals, settles
 * conflicts between opposing statuses whenever one is added, and re-raises both managers' add,
 * update and remove notifications as UnitCondition events. Damage goes through ProcessAbsorb to
 * drain an absorb shield, and the unit's death empties both managers. Dispose detaches the relay
 * handlers, disposes both managers and resets the outward events.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Veltelix.BattleLogic
{
	public class UnitStatusManager  : IDisposable
	{
		public delegate void AddEventHandler(IUnit unit, UnitCondition condition);
		public delegate void UpdateEventHandler(IUnit unit, UnitCondition condition);
		public delegate void RemoveEventHandler(IUnit unit, UnitCondition condition);

		private BuffManager m_buffManager;
		private DebuffManager m_debuffManager;

		public UnitStatusManager(IUnit owner)
		{
			m_buffManager = new BuffManager(owner);
			m_debuffManager = new DebuffManager(owner);

			m_buffManager.Added += OnAddBuff;
			m_buffManager.Updated += OnUpdateBuff;
			m_buffManager.Removed += OnRemoveBuff;

			m_debuffManager.Added += OnAddDebuff;
			m_debuffManager.Updated += OnUpdateDebuff;
			m_debuffManager.Removed += OnRemoveDebuff;
		}

        /// <summary>
        /// No-op defaults let the relay handlers invoke these without null checks; Dispose restores
        /// them, dropping outside subscribers.
        /// </summary>
        public event AddEventHandler Added		= delegate { };
        public event UpdateEventHandler Updated = delegate { };
        public event RemoveEventHandler Removed	= delegate { };

		public AbsorbShield AbsorbShield { get { return (m_buffManager.Get(BuffType.AbsorbShield) as AbsorbShield); } }

		public int Absorb
		{
			get
			{
				var absorb = m_buffManager.Get(BuffType.AbsorbShield) as AbsorbShield;
				return absorb == null ? 0 : absorb.Value;
			}
		}

		public int Defence
		{
			get
			{
				var defDebuf = m_debuffManager.Get(DebuffType.DecreaseDefence) as DecreaseDefence;
				// Returns the DecreaseDefence debuff's value negated, or 0 with no such debuff.
				return defDebuf == null ? 0 : -defDebuf.Value;
			}
		}

		public void Add(IBuff buff)
		{
			// IncreaseAttack clears DecreaseAttack and HealOverTime clears DecreaseDefence; each
			// is then refused if the other debuff remains. The removal happens even when the add
			// is refused: a unit with both debuffs that gets IncreaseAttack loses DecreaseAttack,
			// keeps DecreaseDefence, and the buff goes to OnIgnore. Other buff types are always
			// added.
			bool result = true;
			switch (buff.Type)
			{
				case BuffType.IncreaseAttack: 
					m_debuffManager.Remove(DebuffType.DecreaseAttack);
					result = !m_debuffManager.Has(DebuffType.DecreaseDefence);
					break;
				case BuffType.HealOverTime: 
					m_debuffManager.Remove(DebuffType.DecreaseDefence);
					result = !m_debuffManager.Has(DebuffType.DecreaseAttack);
					break;
			}

			if(result)
				m_buffManager.Add(buff);
			else
				m_buffManager.OnIgnore(buff);
		}

		public void Add(IDebuff debuff)
		{
			// Mirror rule: DecreaseAttack clears HealOverTime and is refused while IncreaseAttack
			// remains; DecreaseDefence clears IncreaseAttack and is refused while HealOverTime
			// remains.
			bool result = true;
			switch (debuff.Type)
			{
				case DebuffType.DecreaseAttack: 
					m_buffManager.Remove(BuffType.HealOverTime);
					result = !m_buffManager.Has(BuffType.IncreaseAttack);
					break;
				case DebuffType.DecreaseDefence: 
					m_buffManager.Remove(BuffType.IncreaseAttack);
					result = !m_buffManager.Has(BuffType.HealOverTime);
					break;
			}

			if (result)
				m_debuffManager.Add(debuff);
			else
				m_debuffManager.OnIgnore(debuff);
		}

		public IBuff Get(BuffType buffType)
		{
			return m_buffManager.Get(buffType);
		}

		public IDebuff Get(DebuffType debuffType)
		{
			return m_debuffManager.Get(debuffType);
		}

		public bool Has(BuffType buffType)
		{
			return m_buffManager.Has(buffType);
		}

		public bool Has(DebuffType debuffType)
		{
			return m_debuffManager.Has(debuffType);
		}

		public bool Has(UnitCondition condition)
		{
			// Maps each condition to its buff or debuff type; an unlisted condition throws
			// NotImplementedException.
			switch (condition)
			{
				case UnitCondition.Might:			return Has(BuffType.IncreaseAttack);
				case UnitCondition.Weakness:		return Has(DebuffType.DecreaseAttack);
				case UnitCondition.Regeneration:	return Has(BuffType.HealOverTime);
				case UnitCondition.Poison:			return Has(DebuffType.Poison);
				case UnitCondition.Ignite:			return Has(DebuffType.Ignite);
				case UnitCondition.Shock:			return Has(DebuffType.Shock);
				case UnitCondition.Shield:			return Has(BuffType.AbsorbShield);
				case UnitCondition.Curse:			return Has(DebuffType.DecreaseDefence);
				case UnitCondition.Provocation:		return Has(BuffType.Provocation);
				case UnitCondition.Stun:			return Has(DebuffType.Stun);
				case UnitCondition.Reflection:		return Has(BuffType.Reflection);
			}

			throw new NotImplementedException(String.Format("Case for {0} not implemented", condition));
		}

		public void SetActive(BuffType buffType, bool active)
		{
			m_buffManager.SetActive(buffType, active);
		}

		public void SetActive(DebuffType debuffType, bool active)
		{
			m_debuffManager.SetActive(debuffType, active);
		}
		
		public void Remove(BuffType buffType)
		{
			m_buffManager.Remove(buffType);
		}

		public void Remove(DebuffType debuffType)
		{
			m_debuffManager.Remove(debuffType);
		}

		public void Tick(BuffTickType tickType)
		{
			m_buffManager.Tick(tickType);
		}

		public void Tick(DebuffTickType tickType)
		{
			m_debuffManager.Tick(tickType);
		}

		public int GetParameter(UnitParam parameter)
		{
			switch (parameter)
			{
				// Net change is the IncreaseAttack value minus the DecreaseAttack value, 0 if
				// neither exists; e.g. 3 and 5 give -2.
				case UnitParam.Attack:
                    {
					    var buff = m_buffManager.Get(BuffType.IncreaseAttack);
					    var debuff = m_debuffManager.Get(DebuffType.DecreaseAttack);

					    var ret = 0;

					    if (buff != null)
						    ret += (buff as IncreaseAttack).Value;
					    if (debuff != null)
						    ret -= (debuff as DecreaseAttack).Value;

					    return ret;
                    }
			}

			// Other parameters log an error and contribute 0 instead of throwing.
			Debug.LogError(String.Format("Case for {0} not implemented", parameter));

			return 0;
		}

		public void ProcessAbsorb(int damage, out int absorbedDamage)
		{
			absorbedDamage = 0;
			// The shield reports how much of this damage it took; once its value reaches 0 it is
			// removed.
			if (m_buffManager.Has(BuffType.AbsorbShield))
			{
				var absorb = m_buffManager.Get(BuffType.AbsorbShield) as AbsorbShield;
				absorb.OnDamage(damage, out absorbedDamage);
				if (absorb.Value == 0)
					m_buffManager.Remove(BuffType.AbsorbShield);
			}
		}

		public void OnAttackBegin()
		{
			m_buffManager.OnAttackBegin();
		}

		public void OnAttackEnd()
		{
			m_buffManager.OnAttackEnd();
		}

		public void OnUnitDeath()
		{
			// Runs from the unit's OnDeath, after Killed handlers have already seen the statuses.
			m_buffManager.RemoveAll();
			m_debuffManager.RemoveAll();
		}

        public void Dispose()
		{
			// Detaches the same handlers the constructor attached.
			m_buffManager.Added -= OnAddBuff;
			m_buffManager.Updated -= OnUpdateBuff;
			m_buffManager.Removed -= OnRemoveBuff;

			m_debuffManager.Added -= OnAddDebuff;
			m_debuffManager.Updated -= OnUpdateDebuff;
			m_debuffManager.Removed -= OnRemoveDebuff;

			m_buffManager.Dispose();
			m_debuffManager.Dispose();

			Added = delegate { };
			Updated = delegate { };
			Removed = delegate { };
		}

		#region Private functions

		void OnAddBuff(IUnit unit, BuffType buffType)
		{
			// Each relay translates the manager's type to a UnitCondition, so listeners get one
			// event stream for buffs and debuffs.
			UnitCondition cond = BuffBase.ToCondition(buffType);
			Added(unit, cond);
		}

		void OnUpdateBuff(IUnit unit, BuffType buffType)
		{
			UnitCondition cond = BuffBase.ToCondition(buffType);
			Updated(unit, cond);
		}

		void OnRemoveBuff(IUnit unit, BuffType buffType)
		{
			UnitCondition cond = BuffBase.ToCondition(buffType);
			Removed(unit, cond);
		}

		void OnAddDebuff(IUnit unit, DebuffType debuffType)
		{
			UnitCondition cond = DebuffBase.ToCondition(debuffType);
			Added(unit, cond);
		}

		void OnUpdateDebuff(IUnit unit, DebuffType debuffType)
		{
			UnitCondition cond = DebuffBase.ToCondition(debuffType);
			Updated(unit, cond);
		}

		void OnRemoveDebuff(IUnit unit, DebuffType debuffType)
		{
			UnitCondition cond = DebuffBase.ToCondition(debuffType);
			Removed(unit, cond);
		}

		#endregion
	}
}
