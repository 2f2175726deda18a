/*
 * Presents a unit's buffs. Each add, update, remove or ignore becomes a condition event, combat
 * text and a per-buff visual effect. Effects are created on first add from BattleSettings prefabs
 * and kept in an array indexed by BuffBase.GetIndexOf. Later adds reuse them, and Dispose destroys
 * them. Absorb shield changes also refresh the health bar with the current health and shield
 * values.
 */
using System;

using Veltelix.BattleLogic;
using UnityEngine;

namespace Veltelix.Battle
{
    public class BuffViewController : IDisposable, IBuffView
    {
        public BuffViewController(Unit unit)
        {
            m_unit = unit;
        }

        public void OnAdd(BuffType buffType)
        {
            // A dead unit only causes an error log; the add still goes ahead.
            if (m_unit.IsDead) Debug.LogError("BuffView.OnAdd - unit is dead");

            if (buffType == BuffType.AbsorbShield)
            {
                OnAddAbsorbShield();
            }

            var condition = BuffBase.ToCondition(buffType);
            m_unit.SendEvent(new UnitEvent.AddCondition(condition));
            SetEffectActive(buffType, true);
            m_unit.CombatText.OnConditionAdd(condition);
        }

        public void OnUpdate(BuffType buffType)
        {
            if (m_unit.IsDead) Debug.LogError("BuffView.OnUpdate - unit is dead");

            if (buffType == BuffType.AbsorbShield)
            {
                OnUpdateAbsorbShield();
            }

            // An update resends the AddCondition event and the combat text, but leaves the visual
            // effect as it is.
            var condition = BuffBase.ToCondition(buffType);
            m_unit.SendEvent(new UnitEvent.AddCondition(condition));
            m_unit.CombatText.OnConditionAdd(condition);
        }

        public void OnRemove(BuffType buffType)
        {
            if (buffType == BuffType.AbsorbShield)
            {
                OnRemoveAbsorbShield();
            }

            // The event and combat text are skipped for a dead unit, but its effect is still
            // hidden below.
            if (m_unit.IsDead == false)
            {
                var condition = BuffBase.ToCondition(buffType);
                m_unit.SendEvent(new UnitEvent.RemoveCondition(condition));
                m_unit.CombatText.OnConditionRemove(condition);
            }

            SetEffectActive(buffType, false);
        }

        public void OnIgnore(BuffType buffType)
        {
            if (m_unit.IsDead == false)
            {
                // An ignored buff only shows removal-style combat text. It sends no event and
                // leaves any effect as it is.
                var condition = BuffBase.ToCondition(buffType);
                m_unit.CombatText.OnConditionRemove(condition);
            }
        }

        public void OnAttackBegin(BuffType buffType)
        {
            int index = BuffBase.GetIndexOf(buffType);
            BuffBehaviour effect = m_effects[index];
            // Unity's bool conversion is false for null or destroyed objects, so attack hooks skip
            // buffs that have no live effect.
            if (effect)
            {
                effect.OnAttackBegin();
            }
        }

        public void OnAttackEnd(BuffType buffType)
        {
            int index = BuffBase.GetIndexOf(buffType);
            BuffBehaviour effect = m_effects[index];
            if (effect)
            {
                effect.OnAttackEnd();
            }
        }

        private void OnAddAbsorbShield()
        {
            UpdateHealthBar();
        }

        private void OnUpdateAbsorbShield()
        {
            UpdateHealthBar();
        }

        private void OnRemoveAbsorbShield()
        {
            UpdateHealthBar();
        }

        /// <summary>
        /// Health is passed as a fraction of MaxHealth; for example, 30 of 120 gives 0.25. The
        /// shield is passed as the raw Absorb value together with the shield's MaxValue, or 0 when
        /// there is no absorb shield.
        /// </summary>
        private void UpdateHealthBar()
        {
            m_unit.HealthBar.StopAnimation();
            float maxHealth = m_unit.MaxHealth;
            float maxShield = m_unit.StatusManager.AbsorbShield != null ? m_unit.StatusManager.AbsorbShield.MaxValue : 0;

            float health = m_unit.Health / maxHealth;

            float shield = m_unit.StatusManager.Absorb;
            m_unit.HealthBar.SetHealth(health);
            m_unit.HealthBar.SetShield(shield, maxShield);
        }

        private void SetEffectActive(BuffType buffType, bool active)
        {
            int index = BuffBase.GetIndexOf(buffType);
            BuffBehaviour effect = m_effects[index];
            if (active == true)
            {
                // создаем эффект, если не существует
                if (effect == null && TryCreateEffect(buffType, out effect) == true)
                {
                    // A Provocation effect is turned 90 degrees about Y and shifted sideways by
                    // the unit's starting bounds extent: toward +x for the Agressor, -x otherwise.
                    // Other effects sit at the bottom anchor's origin.
                    if (buffType == BuffType.Provocation)
                    {
                        m_unit.Behaviour.EffectAnchor.Add(effect.gameObject, EffectAnchorType.Bottom, false);
                        float extentsX = m_unit.Behaviour.StartBounds.extents.x;
                        effect.transform.rotation = Quaternion.Euler(0, 90, 0);
                        effect.transform.localPosition = (m_unit.Side == UnitSide.Agressor) ? Vector3.right * extentsX : -Vector3.right * extentsX;
                    }
                    else
                    {
                        m_unit.Behaviour.EffectAnchor.Add(effect.gameObject, EffectAnchorType.Bottom, false);
                        effect.transform.localPosition = Vector3.zero;
                    }
                }

                // включаем эффект если он создался
                if (effect != null)
                {
                    effect.Appear();
                    // Storing the effect lets later adds show it again instead of creating another
                    // instance.
                    m_effects[index] = effect;
                }
            }
            else if (effect != null)
            {
                // Removal only calls Disappear; the object is kept until Dispose.
                effect.Disappear();
            }
        }

        private bool TryCreateEffect(BuffType buffType, out BuffBehaviour effect)
        {
            effect = null;
            // Returns false when no prefab is configured for the buff type, in which case no
            // effect is shown.
            BuffBehaviour prefab = BattleSettings.Condition.GetPrefab(buffType);
            if (prefab == null) return false;

            effect = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as BuffBehaviour;
            return effect != null;
        }

        public void Dispose()
        {
            for (int i = 0; i < m_effects.Length; ++i)
            {
                if (m_effects[i] != null)
                {
                    if (m_effects[i].gameObject != null)
                    {
                        UnityEngine.Object.Destroy(m_effects[i].gameObject);
                    }
                }

                // Every slot is cleared, even when its object was already gone.
                m_effects[i] = null;
            }
        }

        // ---------------------------------------------

        private Unit m_unit;
        /// <summary>
        /// One slot per BuffBase value, filled on first successful add.
        /// </summary>
        private BuffBehaviour[] m_effects = new BuffBehaviour[BuffBase.Values.Length];
    }
}
