/*
 * Builds the outcome of one ability cast as a list of per-unit effects and a list of per-cell
 * effects, with at most one entry per target so repeated hits on the same unit or cell merge.
 * Evaluate walks every action and each of its target cells. The cell always receives the action,
 * while a unit receives it only if the cell holds a living unit and the roll in IsActionChance
 * succeeds. ApplyBonuses runs on each unit entry once all actions are gathered. The out-parameter
 * overload also builds a second effect aimed back at the caster from actions redirected by
 * reflecting targets and from reflected damage, and hands back null when nothing was reflected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Veltelix.BattleLogic
{
    public class AbilityEffect
    {
        private IUnit m_caster;
        private AbilityType m_abilityType;
        private int m_abilityLevel = 0;

        /// <summary>
        /// One entry per distinct target unit: AddActionForUnit and the reflection pass in Evaluate
        /// look an entry up before adding one.
        /// </summary>
        private List<AbilityEffectForUnit> m_effectsForUnits;
        private List<AbilityEffectForCell> m_effectsForCells;

        /// <summary>
        /// Private, so instances come only from Evaluate; the capacities count actions, not cells,
        /// so they are only a starting size.
        /// </summary>
        private AbilityEffect(IUnit caster, Dictionary<AbilityAction, List<ICell>> targetsForAbilityActions, AbilityType abilityType, int abilityLevel)
        {
            m_caster = caster;
            m_abilityType = abilityType;
            m_abilityLevel = abilityLevel;
            m_effectsForUnits = new List<AbilityEffectForUnit>(targetsForAbilityActions.Count);
            m_effectsForCells = new List<AbilityEffectForCell>(targetsForAbilityActions.Count);
        }

        public IUnit Caster { get { return m_caster; } }
        public AbilityType Type { get { return m_abilityType; } }
        public int Level { get { return m_abilityLevel; } }
        /// <summary>
        /// AsReadOnly wraps the live list, so callers see later additions but cannot add or remove
        /// entries.
        /// </summary>
        public ReadOnlyCollection<AbilityEffectForUnit> EffectsForUnits { get { return m_effectsForUnits.AsReadOnly(); } }
        public ReadOnlyCollection<AbilityEffectForCell> EffectsForCells { get { return m_effectsForCells.AsReadOnly(); } }

        /// <summary>
        /// Evaluates the action's chance expression for this caster and target, clamps it to 0..100
        /// and succeeds when it is at least the random roll; an expression yielding 140 counts as
        /// 100 and one yielding -5 as 0.
        /// </summary>
        public static bool IsActionChance(AbilityAction action, IUnit caster, IUnit target, int abilityLevel, float resultModifier)
        {
            float chance = AbilityExpression.GetResult(action.Chance, caster, target, abilityLevel, resultModifier, false);
            if (chance < 0f) chance = 0f;
            if (chance > 100f) chance = 100f;
            return chance >= BattleLogicConst.GetRandomFrom0To100();
        }

        public static AbilityEffect Evaluate(IUnit caster, Dictionary<AbilityAction, List<ICell>> targetsForAbilityActions, AbilityType abilityType, int abilityLevel, float resultModifier)
        {
            AbilityEffect effect = new AbilityEffect(caster, targetsForAbilityActions, abilityType, abilityLevel);

            foreach (var kvp in targetsForAbilityActions)
            {
                AbilityAction action = kvp.Key;
                List<ICell> cells = kvp.Value;
                foreach (ICell target in cells)
                {
                    // Recorded before the occupancy check, so cell actions reach empty cells and
                    // cells with dead units as well.
                    effect.AddActionForCell(target, action, resultModifier);

                    // Если ячейка пуста то продолжаем
                    // или если юнит в данной ячейке мертв.
                    // Таким образом интересуют только ячейки с живыми юнитами
                    if (target.IsEmpty || target.Unit.IsDead)
                        continue;

                    // шанс воздействия способности
                    if (!IsActionChance(action, caster, target.Unit, abilityLevel, resultModifier))
                        continue;

                    // A unit whose roll fails gets no entry from this action, though another
                    // action may still create one.
                    effect.AddActionForUnit(target.Unit, action, resultModifier);
                }
            }

            // Runs only after every action for every target has been merged into the entries.
            foreach (var unitEffect in effect.m_effectsForUnits)
            {
                unitEffect.ApplyBonuses();
            }
            return effect;
        }
        /// <summary>
        /// Same traversal as the first overload, except that actions against targets with the
        /// Reflection condition are redirected into reflectedEffect against the caster, and
        /// reflected damage is added afterwards.
        /// </summary>
        public static void Evaluate(IUnit caster, Dictionary<AbilityAction, List<ICell>> targetsForAbilityActions, AbilityType abilityType, int abilityLevel, float resultModifier, out AbilityEffect effect, out AbilityEffect reflectedEffect)
        {
            effect = new AbilityEffect(caster, targetsForAbilityActions, abilityType, abilityLevel);
            reflectedEffect = new AbilityEffect(caster, targetsForAbilityActions, abilityType, abilityLevel);

            // Decides at the end whether reflectedEffect is returned or replaced by null.
            bool hasReflectedEffect = false;

            foreach (var kvp in targetsForAbilityActions)
            {
                AbilityAction action = kvp.Key;
                List<ICell> cells = kvp.Value;
                foreach (ICell target in cells)
                {
                    effect.AddActionForCell(target, action, resultModifier);

                    // Если ячейка пуста то продолжаем
                    // или если юнит в данной ячейке мертв.
                    // Таким образом интересуют только ячейки с живыми юнитами
                    if (target.IsEmpty || target.Unit.IsDead)
                        continue;

                    // шанс воздействия способности
                    if (!IsActionChance(action, caster, target.Unit, abilityLevel, resultModifier))
                        continue;

                    bool targetHasReflection = target.Unit.HasCondition(UnitCondition.Reflection);

                    // эффекты лечения и чистого урона не могут быть отражены
                    bool isHeal = action.Type == ActionType.Heal || action.Type == ActionType.TrueDamage;
                    // A reflecting target gets nothing from a non-heal action; the caster's entry
                    // in reflectedEffect takes it instead, while Heal and TrueDamage still land on
                    // the target.
                    if (targetHasReflection && !isHeal)
                        hasReflectedEffect |= reflectedEffect.AddActionForUnit(caster, action, resultModifier);
                    else
                        effect.AddActionForUnit(target.Unit, action, resultModifier);
                }
            }

            // Second pass: each target that has the Reflection condition and a Reflection status
            // passes that status's Percent to ReflectDamage.
            foreach (var unitEffect in effect.m_effectsForUnits)
            {
                unitEffect.ApplyBonuses();

                if (!unitEffect.Target.HasCondition(UnitCondition.Reflection))
                    continue;

                Reflection reflectionStatus = unitEffect.Target.StatusManager.Get(BuffType.Reflection) as Reflection;
                if (reflectionStatus == null)
                    continue;

                AbilityEffectForUnit effectForReflectionTarget;
                // If the caster already has an entry in reflectedEffect, from a redirected action
                // or an earlier reflecting target, the reflected part is merged into it; otherwise
                // ReflectDamage builds a new entry, which is skipped when it returns null.
                if (!reflectedEffect.TryGetResultForUnit(caster, out effectForReflectionTarget))
                {
                    effectForReflectionTarget = unitEffect.ReflectDamage((float)reflectionStatus.Percent);

                    if (effectForReflectionTarget == null)
                        continue;

                    reflectedEffect.m_effectsForUnits.Add(effectForReflectionTarget);
                    hasReflectedEffect = true;
                }
                else
                    hasReflectedEffect |= unitEffect.ReflectDamage((float)reflectionStatus.Percent, effectForReflectionTarget);
            }

            // Callers get null instead of an empty effect when nothing was redirected or
            // reflected.
            if (!hasReflectedEffect)
                reflectedEffect = null;
        }

        /// <summary>
        /// Returns whether the action was accepted; a new entry is kept only if its first action is
        /// accepted, so a target whose action fails leaves no empty entry.
        /// </summary>
        private bool AddActionForUnit(IUnit target, AbilityAction action, float resultModifier)
        {
            AbilityEffectForUnit bonus = null;
            if (!TryGetResultForUnit(target, out bonus))
            {
                bonus = new AbilityEffectForUnit(m_caster, target, m_abilityType);
                if (bonus.AddAction(action, m_abilityType, m_abilityLevel, resultModifier))
                {
                    m_effectsForUnits.Add(bonus);
                    return true;
                }
                return false;
            }
            return bonus.AddAction(action, m_abilityType, m_abilityLevel, resultModifier);
        }
        /// <summary>
        /// Same lookup-or-create as AddActionForUnit, but the result of AddAction is discarded and
        /// no modifier reaches cell actions.
        /// </summary>
        private void AddActionForCell(ICell cell, AbilityAction action, float resultModifier)
        {
            AbilityEffectForCell bonus = null;
            if (!TryGetResultForCell(cell, out bonus))
            {
                bonus = new AbilityEffectForCell(m_caster, cell, m_abilityType);
                if (bonus.AddAction(action, m_abilityType, m_abilityLevel))
                    m_effectsForCells.Add(bonus);
            }
            else
            {
                bonus.AddAction(action, m_abilityType, m_abilityLevel);
            }
        }

        /// <summary>
        /// Linear search using reference equality, since == on an interface type compares
        /// references; null returns false.
        /// </summary>
        public bool TryGetResultForUnit(IUnit unit, out AbilityEffectForUnit effectForUnit)
        {
            effectForUnit = null;
            if (unit == null)
                return false;
            for (int i = 0; i < m_effectsForUnits.Count; i++)
            {
                if (m_effectsForUnits[i].Target == unit)
                {
                    effectForUnit = m_effectsForUnits[i];
                    return true;
                }
            }
            return false;
        }
        public bool TryGetResultForCell(ICell cell, out AbilityEffectForCell effectForCell)
        {
            effectForCell = null;
            if (cell == null)
                return false;
            for (int i = 0; i < m_effectsForCells.Count; i++)
            {
                if (m_effectsForCells[i].Target == cell)
                {
                    effectForCell = m_effectsForCells[i];
                    return true;
                }
            }
            return false;
        }
    }
}
