/*
 * Connects battle-logic debuff notifications to a unit's visuals. An add, update or remove becomes
 * a condition event for the unit's UI plus combat text, an ignore only shows text, and add and
 * remove also switch a per-type effect object. Effect objects are made lazily from prefabs, kept
 * in an array indexed by debuff type, reused across adds, and destroyed by Dispose.
 * DebuffBehaviour, on each effect, switches between its start and end child objects or toggles
 * itself.
 */
using System;
using UnityEngine;

namespace Veltelix.Battle
{
    public class DebuffViewController : IDisposable, Veltelix.BattleLogic.IDebuffView
    {
        public DebuffViewController(Unit unit)
        {
            m_unit = unit;
        }

        public void OnAdd(Veltelix.BattleLogic.DebuffType debuffType)
        {
            // A dead unit is only logged here; the add still goes through.
            if (m_unit.IsDead) {
                Debug.LogError("DebuffView.OnAdd - unit is dead");
            }

            Veltelix.BattleLogic.UnitCondition condition = Veltelix.BattleLogic.DebuffBase.ToCondition(debuffType);

            // Send event to UI of unit
            m_unit.SendEvent(new UnitEvent.AddCondition(condition));

            // Activate effect
            this.SetEffectActive(debuffType, true);

            // Show condition text
            m_unit.CombatText.OnConditionAdd(condition);
        }

        public void OnUpdate(Veltelix.BattleLogic.DebuffType debuffType)
        {
            if (m_unit.IsDead) {
                Debug.LogError("DebuffView.OnUpdate - unit is dead");
            }

            // Unlike OnAdd, an update resends the condition event and the text but does not touch
            // the effect object.
            Veltelix.BattleLogic.UnitCondition condition = Veltelix.BattleLogic.DebuffBase.ToCondition(debuffType);

            // Send event to UI of unit
            m_unit.SendEvent(new UnitEvent.AddCondition(condition));

            // Show condition text
            m_unit.CombatText.OnConditionAdd(condition);
        }

        public void OnRemove(Veltelix.BattleLogic.DebuffType debuffType)
        {
            // Send event to UI of unit
            if (!m_unit.IsDead) {
                // For a dead unit the UI event and the text are skipped, but the effect is still
                // turned off below.
                Veltelix.BattleLogic.UnitCondition condition = Veltelix.BattleLogic.DebuffBase.ToCondition(debuffType);

                m_unit.SendEvent(new UnitEvent.RemoveCondition(condition));

                // Show condition text
                m_unit.CombatText.OnConditionRemove(condition);
            }

            // Deactivate effect
            this.SetEffectActive(debuffType, false);
        }

        /// <summary>
        /// An ignored debuff only shows text, in its condition-removed form. No UI event is sent
        /// and no effect changes.
        /// </summary>
        public void OnIgnore(Veltelix.BattleLogic.DebuffType debuffType)
        {
            // Show condition text
            if (!m_unit.IsDead) {
                m_unit.CombatText.OnConditionRemove(Veltelix.BattleLogic.DebuffBase.ToCondition(debuffType));
            }
        }

        private void SetEffectActive(Veltelix.BattleLogic.DebuffType debuffType, bool active)
        {
            // Each debuff type owns one slot of m_effects, sized from DebuffBase.Values, so an
            // effect created once is found again on later adds.
            int index = Veltelix.BattleLogic.DebuffBase.GetIndexOf(debuffType);
            DebuffBehaviour effect = m_effects[index];

            if (active) {
                // Create effect if it not created yet
                if (effect == null && TryCreateEffect(debuffType, out effect)) {
                    if (m_unit == null) {
                        Debug.LogError("Unit == null");
                    }

                    if (m_unit.Behaviour == null) {
                        Debug.LogError("Unit.Behaviour == null, " + m_unit.Name);
                    }
                    m_unit.Behaviour.EffectAnchor.Add(effect.gameObject, EffectAnchorType.Bottom);
                    effect.transform.localPosition = Vector3.zero;
                }

                // Activate effect (if it's not null)
                if (effect != null) {
                    effect.Appear();
                    // The slot is filled only once an effect exists. When no prefab is found,
                    // nothing is stored and the next add tries to create it again.
                    m_effects[index] = effect;
                }
            }
            else {
                // Deactivate effect (if it's not null)
                if (effect != null) {
                    // Turning the effect off neither destroys it nor clears its slot, so the same
                    // instance appears again on the next add.
                    effect.Disappear();
                }
            }
        }
        /// <summary>
        /// Returns false with a null effect when the settings have no prefab for this type or the
        /// clone is not a DebuffBehaviour. The clone is made at the origin and positioned by the
        /// caller.
        /// </summary>
        private bool TryCreateEffect(Veltelix.BattleLogic.DebuffType debuffType, out DebuffBehaviour effect)
        {
            effect = null;

            DebuffBehaviour prefab = BattleSettings.Condition.GetPrefab(debuffType);
            if (prefab == null) {
                return false;
            }

            effect = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as DebuffBehaviour;

            return effect != null;
        }

        /// <summary>
        /// Destroys every created effect and clears all slots, so a later add creates fresh ones.
        /// </summary>
        public void Dispose()
        {
            // destroy all created effects

            for (int i = 0; i < m_effects.Length; i++) {
                if (m_effects[i] != null) {
                    if (m_effects[i].gameObject != null) {
                        UnityEngine.Object.Destroy(m_effects[i].gameObject);
                    }
                }
                m_effects[i] = null;
            }
        }

        private Unit m_unit;
        private DebuffBehaviour[] m_effects = new DebuffBehaviour[Veltelix.BattleLogic.DebuffBase.Values.Length];
    }

    public class DebuffBehaviour : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_effectOnStart;

        [SerializeField]
        private GameObject m_effectOnEnd;

        public void Awake()
        {
            if (m_effectOnStart != null)
                m_effectOnStart.SetActive(false);
            if (m_effectOnEnd != null)
                m_effectOnEnd.SetActive(false);
        }

        /// <summary>
        /// Hides the end effect and shows the start effect; with no start effect, the whole object
        /// is enabled instead.
        /// </summary>
        public void Appear()
        {
            if (m_effectOnEnd != null)
                m_effectOnEnd.gameObject.SetActive(false);
            if (m_effectOnStart != null)
                m_effectOnStart.gameObject.SetActive(true);
            else
                gameObject.SetActive(true);
        }

        /// <summary>
        /// Mirror of Appear: hides the start effect and shows the end effect, or disables the whole
        /// object when there is no end effect.
        /// </summary>
        public void Disappear()
        {
            if (m_effectOnStart != null)
                m_effectOnStart.gameObject.SetActive(false);
            if (m_effectOnEnd != null)
                m_effectOnEnd.gameObject.SetActive(true);
            else
                gameObject.SetActive(false);
        }
    }

}
