/*
 * Keeps the buffs on one unit, at most one entry per BuffType since Add is the only place that
 * appends. Every change is reported first to subscribers of Added, Updated and Removed, then to a
 * buff view obtained from BattleViewContainer at construction. Adding a type already present hands
 * the newcomer to the stored buff's Update instead of storing it, and Updated fires only when that
 * call returns true. Tick runs the buffs whose tick type matches. It drops those whose Tick
 * returns false or whose TicksLeft is 0 afterwards. Dispose passes disposal on to the view.
 */
using System;
using System.Collections.Generic;

namespace Veltelix.BattleLogic
{
    /// <summary>
    /// Buff bookkeeping for a single unit; the owner is fixed at construction and must be non-null.
    /// </summary>
    public class BuffManager : IDisposable
    {
        private IUnit               m_owner;
        private IBuffView           m_view;
        /// <summary>
        /// Initial capacity is taken from the length of BuffBase.Values, matching at most one buff
        /// per type.
        /// </summary>
        private List<BuffBase>      m_buffs         = new List<BuffBase>(BuffBase.Values.Length);
        /// <summary>
        /// Scratch list reused by every Tick call to avoid allocating; it is cleared at the start
        /// of each Tick, so its contents mean something only during one call.
        /// </summary>
        private List<BuffBase>      localVar_removedBuffs = new List<BuffBase>();

        public delegate void AddEventHandler(IUnit unit, BuffType buffType);
        public delegate void RemoveEventHandler(IUnit unit, BuffType buffType);
        public delegate void UpdateEventHandler(IUnit unit, BuffType buffType);

        /// <summary>
        /// Each backing delegate starts as an empty anonymous method, so OnAdd, OnUpdate and
        /// OnRemove can invoke it without a null check even with no subscribers.
        /// </summary>
        private AddEventHandler
        updatingAdd = delegate(IUnit a, BuffType b) { };
        public event AddEventHandler Added
        {
            add { 
                updatingAdd += value;
            }
            remove {
                updatingAdd -= value;
            }
        }
        
        private UpdateEventHandler 
        updatingUpdated = delegate(IUnit a, BuffType b) { };
        public event UpdateEventHandler Updated
        {
            add { 
                updatingUpdated += value;
            }
            remove {
                updatingUpdated -= value;
            }
        }
        private RemoveEventHandler
        updatingRemove = delegate(IUnit a, BuffType b) { };
        public event RemoveEventHandler Removed
        {
            add { 
                updatingRemove += value;
            }
            remove {
                updatingRemove -= value;
            }
        }

        public BuffManager(IUnit owner)
        {
            if (owner == null)
            {
                throw new ArgumentException("Buff owner is null");
            }

            m_owner = owner;
            // The view is chosen once here, by the value of BattleViewContainer.Mock at this
            // moment.
            m_view = BattleViewContainer.GetBuff(owner);
        }

        public void Add(IBuff buff)
        {
            // A dead owner throws instead of being ignored, so callers must check IsDead before
            // adding.
            if (m_owner.IsDead)
            {
                throw new ArgumentException("Unit is dead");
            }

            // Explicit cast: an IBuff that is not a BuffBase throws InvalidCastException here,
            // before anything changes.
            BuffBase sBuff = (BuffBase)buff;

            for (int i = 0; i < m_buffs.Count; ++i)
            {
                if (m_buffs[i].Type != buff.Type)
                {
                    continue;
                }

                // The stored buff absorbs the newcomer, and the passed object is not kept either
                // way; return ends the search at the first match.
                if (m_buffs[i].Update(sBuff) == true)
                {
                    OnUpdate(buff);
                }
                return;
            }

            // No buff of this type yet, so the passed instance itself is stored.
            m_buffs.Add(sBuff);

            OnAdd(buff);
        }

        public IBuff Get(BuffType buffType)
        {
            for (int i = 0; i < m_buffs.Count; ++i)
            {
                if (m_buffs[i].Type == buffType)
                {
                    return m_buffs[i];
                }
            }
            return null;
        }

        public bool Has(BuffType buffType)
        {
            for (int i = 0; i < m_buffs.Count; ++i)
            {
                if (m_buffs[i].Type == buffType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the flag on matching entries only; neither events nor the view are told.
        /// </summary>
        public void SetActive(BuffType buffType, bool active)
        {
            for (int i = 0; i < m_buffs.Count; ++i)
            {
                if (m_buffs[i].Type == buffType)
                {
                    m_buffs[i].Active = active;
                }
            }
        }

        /// <summary>
        /// Each matching entry is taken out of the list before Removed and the view hear of it; no
        /// match does nothing.
        /// </summary>
        public void Remove(BuffType buffType)
        {
            for (int i = 0; i < m_buffs.Count; ++i)
            {
                if (m_buffs[i].Type != buffType)
                {
                    continue;
                }

                IBuff removedBuff = m_buffs[i];
                m_buffs.RemoveAt(i);
                OnRemove(removedBuff);
            }
        }

        /// <summary>
        /// Notifies for every buff while the list is still intact and only then clears it, so
        /// handlers running during the notifications still find the buffs.
        /// </summary>
        public void RemoveAll()
        {
            for (int i = 0; i < m_buffs.Count; ++i)
            {
                OnRemove(m_buffs[i]);
            }
            m_buffs.Clear();
        }

        /// <summary>
        /// Only forwards to the view; the list and the events are untouched.
        /// </summary>
        public void OnIgnore(IBuff buff)
        {
            m_view.OnIgnore(buff.Type);
        }

        /// <summary>
        /// Runs in two passes, ticking and collecting first and removing afterwards, so the index
        /// loop never walks a list that is shrinking.
        /// </summary>
        public void Tick(BuffTickType tickType)
        {
            localVar_removedBuffs.Clear();

            for (int i = 0; i < m_buffs.Count; ++i)
            {
                BuffBase buff = m_buffs[i];
                if (buff.TickType != tickType)
                {
                    continue;
                }

                // A buff leaves when its Tick returns false or when, after a successful tick, its
                // TicksLeft is 0.
                if (buff.Tick(m_owner) == false) {
                    localVar_removedBuffs.Add(buff);
                }
                else if (buff.TicksLeft == 0)
                {
                    localVar_removedBuffs.Add(buff);
                }
            }

            for (int i = 0; i < localVar_removedBuffs.Count; ++i)
            {
                BuffBase buff = localVar_removedBuffs[i];
                // The Remove result gates the notification, so a buff no longer in m_buffs when
                // this loop reaches it raises no Removed.
                if (m_buffs.Remove(buff) == true)
                {
                    OnRemove(buff);
                }
            }
        }

        /// <summary>
        /// Tells the view about every current buff type, active or not.
        /// </summary>
        public void OnAttackBegin()
        {
            foreach (var buff in m_buffs)
            {
                m_view.OnAttackBegin(buff.Type);
            }
        }

        public void OnAttackEnd()
        {
            foreach (var buff in m_buffs)
            {
                m_view.OnAttackEnd(buff.Type);
            }
        }

        /// <summary>
        /// In all three notifiers the event handlers run before the view is told.
        /// </summary>
        private void OnAdd(IBuff buff)
        {
            updatingAdd(m_owner, buff.Type);
            m_view.OnAdd(buff.Type);
        }

        private void OnUpdate(IBuff buff)
        {
            updatingUpdated(m_owner, buff.Type);
            m_view.OnUpdate(buff.Type);
        }

        private void OnRemove(IBuff buff)
        {
            updatingRemove(m_owner, buff.Type);
            m_view.OnRemove(buff.Type);
        }

        public void Dispose()
        {
            m_view.Dispose();
        }
    }
}
