/*
 * Resolves an ability against target cells grouped by action, in a fixed order. First it spawns
 * attack effects on every listed cell. It then drops empty or dead cells, evaluates the combined
 * effect and applies it at once, storing any reflected part on the caster. Last, it spawns hit
 * effects and plays hit animations on the surviving targets. Process wraps this with caster and
 * data checks, a side-dependent global effect and an optional camera shake, and ProcessPassive
 * first builds the target map from the ability's actions. The static constructor runs one mock
 * battle with the shared Mock flag forced on, then puts the flag back.
 */
using Veltelix.BattleLogic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace Veltelix.Battle
{
    public static class AbilityProcessor
    {
        /// <summary>
        /// Indexed by the caster's side cast to int, together with GlobalEffectRot, so the side
        /// value must be 0 or 1; index 0 places the effect at x = 12 with a 270 degree yaw, and
        /// index 1 mirrors it at x = -12 with 90 degrees.
        /// </summary>
        public static readonly Vector3[] GlobalEffectPos = new Vector3[]
        {
            new Vector3(12f, 0f, 0f),
            new Vector3(-12f, 0f, 0f),
        };

        public static readonly Quaternion[] GlobalEffectRot = new Quaternion[]
        {
            Quaternion.Euler(0f, 270f, 0f),
            Quaternion.Euler(0f, 90f, 0f)
        };

        /// <summary>
        /// Global switch checked in Process; when it is false, abilities still apply but never
        /// shake the camera.
        /// </summary>
        public static bool CameraShakeEnabled = true;

        private static readonly string FxUnitThicknessTag = "fx_unit_thickness";
        /// <summary>
        /// Added to the look-at angles of effects on other cells, turning them half a turn about
        /// the vertical axis.
        /// </summary>
        private static readonly Vector3 localVar_effectRotation = new Vector3(0f, 180f, 0f);

        /// <summary>
        /// Saves BattleViewContainer.Mock and sets it to true before the auto battle runs, then
        /// restores the saved value afterwards. Both heroes get three units with random ids and the
        /// same arguments, and the winner is discarded.
        /// </summary>
        static AbilityProcessor()
        {
            AiBehaviourManager.Init();

            // Emulate Mock
            bool mock = BattleViewContainer.Mock;

            BattleViewContainer.Mock = true;
            HeroLogic mock0HeroLogic = new HeroLogic(string.Empty, UnitSide.Agressor,
                new UnitLogic(StorageBase<UnitData>.Instance.GetRandomId(), 21,
                    UnitVariation.Common),
                new UnitLogic(StorageBase<UnitData>.Instance.GetRandomId(), 21,
                    UnitVariation.Common),
                new UnitLogic(StorageBase<UnitData>.Instance.GetRandomId(), 21,
                    UnitVariation.Common)
            );
            HeroLogic mock1HeroLogic = new HeroLogic(string.Empty, UnitSide.Defender,
                new UnitLogic(StorageBase<UnitData>.Instance.GetRandomId(), 21,
                    UnitVariation.Common),
                new UnitLogic(StorageBase<UnitData>.Instance.GetRandomId(), 21,
                    UnitVariation.Common),
                new UnitLogic(StorageBase<UnitData>.Instance.GetRandomId(), 21,
                    UnitVariation.Common)
            );
            BattleLogic.AutoBattle.GetWinner(mock0HeroLogic, mock1HeroLogic);
            BattleViewContainer.Mock = mock;
        }

        /// <summary>
        /// The body is empty, but calling any static member makes the static constructor above run
        /// first if it has not run yet.
        /// </summary>
        public static void Init()
        {
        }

        public static Vector3 GetLookAtPos(Unit unit, ReadOnlyCollection<ICell> allCells)
        {
            var target = AbilityTargets.GetLookAtTarget(unit, allCells);
            return target.View.WorldPosition;
        }

        public static AbilityResult Process(
            Unit caster,
            AbilityData abilityData,
            int abilityLevel,
            float resultModifier,
            AbilityType abilityType,
            Dictionary<AbilityAction, List<ICell>> targetsByAction)
        {
            if (abilityData == null)
            {
                Debug.LogError("Ability data is null");
                return AbilityResult.CreateEmpty(caster);
            }

            if (caster.IsDead)
            {
                Debug.LogError($"Process ability {abilityData.Name} failed. Caster is dead");
                return AbilityResult.CreateEmpty(caster);
            }

            // ProcessActions may remove cells from the lists in targetsByAction, so the caller's
            // dictionary is changed by this call.
            var result = ProcessActions(caster, targetsByAction, abilityLevel, resultModifier, abilityData.HitEffectId, abilityType);
            // An empty result returns before the global effect and shake, so an ability that hit
            // nothing shows neither.
            if (result.IsEmpty)
            {
                return AbilityResult.CreateEmpty(caster);
            }

            // When GlobalEffectOnAnimStart is true, the global effect is not spawned here at all.
            if (!abilityData.GlobalEffectOnAnimStart)
            {
                var fx = BattleEffect.Instantiate(
                    abilityData.GlobalEffect,
                    GlobalEffectPos[(int) caster.Side],
                    GlobalEffectRot[(int) caster.Side],
                    Vector3.one,
                    BattleSettings.GetEffectSoundVolume(caster.Side),
                    "Default");
                // The skin is applied only if the spawned effect carries an EffectSkin component.
                var effectSkin = fx != null ? fx.GetComponent<EffectSkin>() : null;
                if (effectSkin != null)
                {
                    effectSkin.SetSkin(caster.UnitData.Skin);
                }
            }

            if (CameraShakeEnabled && abilityData.ShakeCamera != null)
            {
                TweenCam.CameraController.Instance.Shake(
                    abilityData.ShakeCamera.x,
                    abilityData.ShakeCamera.y,
                    abilityData.ShakeCamera.duration,
                    abilityData.ShakeCamera.delay,
                    abilityData.ShakeCamera.EaseType);
            }

            return result;
        }

        public static AbilityResult ProcessPassive(
            Unit caster,
            PassiveAbility ability,
            ReadOnlyCollection<ICell> targets,
            ReadOnlyCollection<ICell> allCells)
        {
            // Passing null for predefinedTargets leaves target selection entirely to
            // AbilityTargets.Get.
            return ProcessPassive(caster, ability, targets, null, allCells);
        }

        public static AbilityResult ProcessPassive(
            Unit caster,
            PassiveAbility ability,
            ReadOnlyCollection<ICell> targets,
            List<ICell> predefinedTargets,
            ReadOnlyCollection<ICell> allCells)
        {
            if (ability == null)
            {
                Debug.LogError("Passive ability is null");
                return AbilityResult.CreateEmpty(caster);
            }

            if (ability.AbilityData == null)
            {
                Debug.LogError("Passive ability data is null");
                return AbilityResult.CreateEmpty(caster);
            }

            var targetsByAction = AbilityTargets.Get(caster, ability.AbilityData.Actions, targets, predefinedTargets);
            // Passive abilities always use AbilityType.Passive and take their level and modifier
            // from the ability instance rather than from parameters.
            return ProcessActions(caster, targetsByAction, ability.Level, ability.ResultModifier, ability.AbilityData.HitEffectId, AbilityType.Passive);
        }

        /// <summary>
        /// Merges the cells of every action in every dictionary into a set, so a cell targeted by
        /// several actions appears once; the list order follows the HashSet and is not the input
        /// order.
        /// </summary>
        public static List<ICell> GetTargetsList(Dictionary<AbilityAction, List<ICell>>[] targetsByAction)
        {
            var targetsSet = new HashSet<ICell>();
            for (int i = 0; i < targetsByAction.Length; i++)
            {
                foreach (var kvp in targetsByAction[i])
                {
                    targetsSet.UnionWith(kvp.Value);
                }
            }
            return targetsSet.ToList();
        }

        public static AbilityResult ProcessActions(
            Unit caster,
            Dictionary<AbilityAction, List<ICell>> targetsByAction,
            int abilityLevel,
            float resultModifier,
            int hitEffectId,
            AbilityType abilityType)
        {
            if (targetsByAction == null)
            {
                return AbilityResult.CreateEmpty(caster);
            }
            bool isUsed = false;
            foreach (var kvp in targetsByAction)
            {
                var targets = kvp.Value;
                var action = kvp.Key;
                if (targets.Count == 0)
                {
                    continue;
                }

                // isUsed is set before pruning, so an action whose cells are all empty or dead
                // still counts as used and the ability is still evaluated.
                isUsed = true;
                // Атакующие эффекты
                CreateEffectsOnActionTargets(action.EffectAtk, action.EffectAtkAnchor, caster, targets);

                // Removing with i-- keeps the index on the element that shifted into slot i. The
                // IsEmpty check comes first so that unit, which may be null for an empty cell, is
                // only read for occupied cells.
                for (int i = 0; i < targets.Count; i++)
                {
                    var target = targets[i];
                    var unit = target.Unit as Unit;
                    if (target.IsEmpty || unit.IsDead)
                    {
                        targets.RemoveAt(i--);
                    }
                }
            }

            if (!isUsed)
            {
                return AbilityResult.CreateEmpty(caster);
            }

            AbilityEffect abilityEffect, reflectedEffect;
            // The effect is applied right away through BattleCalculator, and the reflected part is
            // kept on the caster, before any hit visuals are created below.
            AbilityEffect.Evaluate(caster, targetsByAction, abilityType, abilityLevel, resultModifier, out abilityEffect, out reflectedEffect);

            // Hack: применение сразу
            AbilityResult result = BattleCalculator.ApplyAbilityEffect(abilityEffect);
            caster.AddReflectedEffect(reflectedEffect);

            // This pass sees the pruned lists, so actions left with no live targets get no hit
            // effects or animations.
            foreach (var kvp in targetsByAction)
            {
                var targets = kvp.Value;
                var action = kvp.Key;
                if (targets.Count == 0)
                {
                    continue;
                }

                // Защитные эффекты
                CreateEffectsOnActionTargets(
                    action.EffectHit,
                    action.EffectHitAnchor,
                    caster,
                    targets,
                    (cell) => !cell.IsEmpty);

                // ПРОИГРЫВАНИЕ АНИМАЦИИ ПОПАДАНИЯ
                PlayHitAnimationOnActionTargets(
                    targets, 
                    hitEffectId,
                    (cell) => {
                        if (cell.IsEmpty)
                        {
                            return false;
                        }

                        AbilityEffectForUnit effect = null;
                        if (!abilityEffect.TryGetResultForUnit(cell.Unit, out effect))
                        {
                            return false;
                        }

                        // The hit animation plays only when Damage plus TrueDamage is nonzero; for
                        // example, Damage 12 with no TrueDamage gives 12 and plays, while a unit
                        // whose effect has neither gives 0 and is skipped.
                        var damage = 0;
                        if (effect.Damage != null)
                        {
                            damage += effect.Damage.TotalInt;
                        }
                        if (effect.TrueDamage != null)
                        {
                            damage += effect.TrueDamage.TotalInt;
                        }

                        return damage != 0;
                    });
            }

            return result;
        }

        public static AbilityEffect ProcessActionsPrediction(
            IUnit caster,
            Dictionary<AbilityAction, List<ICell>> targetsByAction,
            int abilityLevel,
            float resultModifier,
            bool prediction = false)
        {
            // Only evaluates the effect: nothing is applied, spawned or animated, and the type is
            // always Special whatever ability is being predicted.
            return AbilityEffect.Evaluate(caster, targetsByAction, AbilityType.Special, abilityLevel, resultModifier);
        }

        private static void CreateEffectsOnActionTargets(
            string effectName,
            EffectAnchorType anchorType,
            Unit caster,
            List<ICell> targets,
            Func<ICell, bool> predicate = null)
        {
            // A null or empty effect name spawns nothing for any target.
            if (string.IsNullOrEmpty(effectName))
            {
                return;
            }

            for (int i = 0; i < targets.Count; i++)
            {
                var target = targets[i];
                var unit = target.Unit as Unit;
                if (predicate != null && !predicate(target))
                {
                    continue;
                }

                Vector3 position = target.View.WorldPosition;
                Vector3 rotation = Vector3.zero;
                Vector3 scale = Vector3.zero;
                // On the caster's own cell the effect copies the caster's rotation. Any other cell
                // gets a rotation looking from the caster toward the target, then turned half a
                // turn, which avoids a zero look direction.
                if (target == caster.Cell)
                {
                    var worldRotation = caster.WorldRotation;
                    rotation = worldRotation.eulerAngles;
                }
                else
                {
                    rotation = Quaternion.LookRotation(position - caster.WorldPosition).eulerAngles + localVar_effectRotation;
                }
                // Occupied cells use the unit's EffectScale, and empty cells use unit scale.
                scale = !target.IsEmpty ? unit.EffectScale : Vector3.one;

                var effect = BattleEffect.Instantiate(
                    effectName,
                    target.View.WorldPosition,
                    Quaternion.Euler(rotation),
                    scale,
                    BattleSettings.GetEffectSoundVolume(caster.Side),
                    "Default");

                // Effects on empty cells are spawned but not attached to any unit anchor.
                if (effect == null || target.IsEmpty)
                {
                    continue;
                }

                unit.Behaviour.EffectAnchor.Add(effect, anchorType);

                // Effects whose tag contains the thickness marker are moved forward along their
                // own axis by the unit's Thickness, pushing them out from the unit's centre.
                if (effect.tag.Contains(FxUnitThicknessTag) && !target.IsEmpty)
                {
                    effect.transform.Translate(Vector3.forward * unit.Thickness);
                }
            }
        }

        private static void PlayHitAnimationOnActionTargets(
            List<ICell> targets,
            int hitEffectId, 
            Func<ICell, bool> predicate = null)
        {
            var clip = BattleSettings.HitEffect.GetClip(hitEffectId);
            // Without a clip for hitEffectId, no target animates.
            if (clip == null)
            {
                return;
            }

            for (int i = 0; i < targets.Count; i++)
            {
                var target = targets[i];
                if (target == null)
                {
                    Debug.LogError("PlayHitAnimationOnActionTargets - Cell is null");
                    continue;
                }

                var unit = target.Unit as Unit;
                // Occupied cells whose unit has no GameObject are skipped before the predicate is
                // asked.
                if (!target.IsEmpty && unit.GameObject == null)
                {
                    continue;
                }

                if (predicate != null && !predicate(target))
                {
                    continue;
                }

                // Dead units are skipped even when the predicate accepts them.
                if (!target.Unit.IsDead)
                {
                    unit.Behaviour.PlayAnimationOnSkinnedMesh(clip);
                }
            }
        }
    }
}
