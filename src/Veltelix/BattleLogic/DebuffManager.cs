/*
 * Keeps the debuffs on one unit, at most one entry per DebuffType. Each add, merge and removal is
 * reported first to event subscribers, then to a debuff view chosen by BattleViewContainer when
 * the manager is built. Add either stores a new type or merges into the existing entry through
 * DebuffBase.Update. Tick runs matching debuffs through DebuffBase.Tick, whose effects can damage
 * the owner, and removes the expired ones in a second pass. Unlike BuffManager, it has no attack
 * begin or end forwarding.
 */
using System;
using System.Collections.Generic;

namespace Veltelix.BattleLogic
{
    public class DebuffManager : IDisposable
    {
        private IUnit               m_owner;
        private IDebuffView         m_view;
        /// <summary>
        /// One slot per DebuffType value, matching at most one stored debuff per type.
        /// </summary>
        private List<DebuffBase>    m_debuffs       = new List<DebuffBase>(DebuffBase.Values.Length);
        /// <summary>
        /// Scratch list for Tick, cleared at the start of every call.
        /// </summary>
        private List<DebuffBase>    localVar_removedDebuffs    = new List<DebuffBase>();

        public delegate void AddEventHandler(IUnit unit, DebuffType debuffType);
        
        /// <summary>
        /// Empty default delegates let the notifiers invoke without a null check.
        /// </summary>
        private AddEventHandler         
        updatingAdd = delegate(IUnit a, DebuffType b) { };
        public event AddEventHandler Added
        {
            add { 
                updatingAdd += value;
            }
            remove {
                updatingAdd -= value;
            }
        }

        public delegate void UpdateEventHandler(IUnit unit, DebuffType debuffType);
        
        private UpdateEventHandler
        updatingUpdated = delegate(IUnit a, DebuffType b) { };
        public event UpdateEventHandler Updated
        {
            add { 
                updatingUpdated += value;
            }
            remove {
                updatingUpdated -= value;
            }
        }

        public delegate void RemoveEventHandler(IUnit unit, DebuffType debuffType);
        
        private RemoveEventHandler
        updatingRemove = delegate(IUnit a, DebuffType b) { };
        public event RemoveEventHandler Removed
        {
            add { 
                updatingRemove += value;
            }
            remove {
                updatingRemove -= value;
            }
        }

        public DebuffManager(IUnit owner)
        {
            if (owner == null)
            {
                throw new ArgumentException("Debuff owner is null");
            }

            m_owner = owner;
            // The view depends on BattleViewContainer.Mock at construction time.
            m_view = BattleViewContainer.GetDebuff(owner);
        }

        public void Add(IDebuff debuff)
        {
            // Adding to a dead owner throws, so callers check IsDead first.
            if (m_owner.IsDead)
            {
                throw new ArgumentException("Unit is dead");
            }

            // A non-DebuffBase IDebuff throws InvalidCastException here, before any state changes.
            DebuffBase sDebuff = (DebuffBase)debuff;

            for (int i = 0; i < m_debuffs.Count; ++i)
            {
                if (m_debuffs[i].Type != debuff.Type)
                {
                    continue;
                }
                // Update returns false when IsCurrentBetter keeps the current debuff; the newcomer
                // is then dropped without raising Updated.
                if (m_debuffs[i].Update(sDebuff) == true)
                {
                    OnUpdate(debuff);
                }
                return;
            }

            // New type: the passed instance itself is stored and Added fires.
            m_debuffs.Add(sDebuff);

            OnAdd(debuff);
        }

        public IDebuff Get(DebuffType debuffType)
        {
            for (int i = 0; i < m_debuffs.Count; ++i)
            {
                if (m_debuffs[i].Type == debuffType)
                {
                    return m_debuffs[i];
                }
            }
            return null;
        }

        public bool Has(DebuffType debuffType)
        {
            for (int i = 0; i < m_debuffs.Count; ++i)
            {
                if (m_debuffs[i].Type == debuffType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// While inactive, DebuffBase.Tick skips both the effect and the countdown, and
        /// DecreaseAttack and DecreaseDefence report a Value of 0, so deactivating both pauses and
        /// mutes a debuff.
        /// </summary>
        public void SetActive(DebuffType debuffType, bool active)
        {
            for (int i = 0; i < m_debuffs.Count; ++i)
            {
                if (m_debuffs[i].Type == debuffType)
                {
                    m_debuffs[i].Active = active;
                }
            }
        }

        /// <summary>
        /// Each matching entry leaves the list before Removed and the view are told.
        /// </summary>
        public void Remove(DebuffType debuffType)
        {
            for (int i = 0; i < m_debuffs.Count; ++i)
            {
                if (m_debuffs[i].Type != debuffType)
                {
                    continue;
                }

                IDebuff removedDebuff = m_debuffs[i];
                m_debuffs.RemoveAt(i);
                OnRemove(removedDebuff);
            }
        }

        /// <summary>
        /// Notifies while the list is still full, then clears it.
        /// </summary>
        public void RemoveAll()
        {
            for (int i = 0; i < m_debuffs.Count; ++i)
            {
                OnRemove(m_debuffs[i]);
            }
            m_debuffs.Clear();
        }

        /// <summary>
        /// View-only notice; the list and the events do not change.
        /// </summary>
        public void OnIgnore(IDebuff debuff)
        {
            m_view.OnIgnore(debuff.Type);
        }

        /// <summary>
        /// Debuff effects run in the first pass, for example DamageOverTime damaging the owner, and
        /// removals happen in the second pass, after the loop.
        /// </summary>
        public void Tick(DebuffTickType tickType)
        {
            localVar_removedDebuffs.Clear();
            for (int i = 0; i < m_debuffs.Count; ++i)
            {
                DebuffBase debuff = m_debuffs[i];
                if (debuff.TickType != tickType)
                {
                    continue;
                }

                // A duration 2 DecisionEnd debuff acts on two ticks and is removed in the call
                // that leaves it at 0; on a dead owner Tick returns false and the debuff is
                // removed without acting.
                if (debuff.Tick(m_owner) == false)
                {
                    localVar_removedDebuffs.Add(debuff);
                }
                else if (debuff.TicksLeft == 0)
                {
                    localVar_removedDebuffs.Add(debuff);
                }
            }

            for (int i = 0; i < localVar_removedDebuffs.Count; ++i)
            {
                DebuffBase debuff = localVar_removedDebuffs[i];
                // Only entries still present raise Removed.
                if (m_debuffs.Remove(debuff) == true)
                {
                    OnRemove(debuff);
                }
            }
        }

        /// <summary>
        /// Events fire before the view in all three notifiers.
        /// </summary>
        private void OnAdd(IDebuff debuff)
        {
            updatingAdd(m_owner, debuff.Type);
            m_view.OnAdd(debuff.Type);
        }

        private void OnUpdate(IDebuff debuff)
        {
            updatingUpdated(m_owner, debuff.Type);
            m_view.OnUpdate(debuff.Type);
        }

        private void OnRemove(IDebuff debuff)
        {
            updatingRemove(m_owner, debuff.Type);
            m_view.OnRemove(debuff.Type);
        }

        public void Dispose()
        {
            m_view.Dispose();
        }
    }
}
