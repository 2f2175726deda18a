/*
 * Paces the battle scene for a logic-side round system. Each Update overload takes the current
 * auto-attack or round state and answers Done or InProgress, so each case acts as a gate built on
 * timers, unit animations, ability camera durations and ArenaMain coroutines. The constructor
 * subscribes to state changes, whose handler stamps m_stateStartTime for StateDuration, and
 * Dispose removes that subscription. Several fields carry values from one state to a later one:
 * the NaN-reset camera duration, the reflection-wait flag, the auto-attack end time and the
 * glyph-activation flag that AI actions set for GlyphActivation.
 */
using System;
using System.Collections.ObjectModel;
using Veltelix.BattleLogic;
using UnityEngine;

namespace Veltelix.Battle
{
    public class RoundSystemView : IRoundSystemView
    {
        IRoundSystem m_roundSystem;
        IBattlefield m_battlefield;
        ArenaMain m_arenaMain;

        /// <summary>
        /// Time of the last AutoAttackState.Attack call; AttackEnd measures the minimum attack time
        /// from it.
        /// </summary>
        float m_lastAutoAttackTime;        
        float m_stateStartTime;
        /// <summary>
        /// Camera hold time for the current actions state. NaN means it is not computed yet, and
        /// the actions states fill it on their first call.
        /// </summary>
        float m_abilityCameraDuration;
        /// <summary>
        /// Set when AI actions start the glyph camera; GlyphActivation waits on it and then clears
        /// it.
        /// </summary>
        bool m_waitForGlyphActivation;
        SwapAi m_swapAi = new SwapAi();
        ReadOnlyCollection<IUnit> m_allUnits;
        ReadOnlyCollection<ICell> m_allCells;
        /// <summary>
        /// Whether the camera task after the AI attack was issued during the current AiActions
        /// state; it is cleared when that state finishes.
        /// </summary>
        bool m_cameraAfterAiAttackStarted;
        /// <summary>
        /// Time the auto attack finished; the auto-attack Reflection state counts its delay from
        /// here rather than from its own start.
        /// </summary>
        float m_autoAttackEndTime;
        /// <summary>
        /// Whether the current reflection phase has reflected effects to wait for. Each
        /// reflection-begin case writes it, and the reflection case that follows reads it.
        /// </summary>
        bool m_waitReflectionDelay;

        public RoundSystemView(IRoundSystem roundSystem)
        {
            m_roundSystem = roundSystem;
            m_battlefield = roundSystem.Battlefield;
            m_allUnits = m_battlefield.GetAllUnits();
            m_allCells = m_battlefield.GetAllCells();
            // Requires a scene object named ArenaMain that carries an ArenaMain component.
            // GameObject.Find returns null otherwise, and GetComponent then throws.
            m_arenaMain = GameObject.Find("ArenaMain").GetComponent<ArenaMain>();

            // From construction on, every state change resets the state timer; Dispose removes
            // both handlers.
            m_roundSystem.StateChanged += OnRoundStateChanged;
            m_roundSystem.NextGlyphSetted += OnSetNextGlyph;
        }

        /// <summary>
        /// Remaining player-turn time, clamped at zero, and 0 in any other state. Example: a 30 s
        /// turn that is 12 s in gives 18; at 35 s it gives 0.
        /// </summary>
        public float StateTimeLeft
        {
            get
            {
                switch (m_roundSystem.State)
                {
                    case RoundState.PlayerTurn:
                        return Math.Max(0f, BattleSettings.Timers.PlayerTurnDuration - StateDuration);
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Seconds since the last state change. Before any change m_stateStartTime is 0, so this
        /// equals Time.time.
        /// </summary>
        float StateDuration
        {
            get
            {
                return Time.time - m_stateStartTime;
            }
        }

        /// <summary>
        /// Only the player turn can time out, and never when InfinitePlayerTurn is set. The
        /// comparison is strict, so reaching the duration exactly does not count as up yet.
        /// </summary>
        public bool IsStateTimeUp()
        {
            switch (m_roundSystem.State)
            {
                case RoundState.PlayerTurn:
                    if (BattleSettings.Timers.InfinitePlayerTurn)
                    {
                        return false;
                    }

                    return StateDuration > BattleSettings.Timers.PlayerTurnDuration;
                default:
                    return false;
            }
        }

        public StateStatus Update(AutoAttackState currentState)
        {
            switch (currentState)
            {
                default:
                    // Any state value without a case here throws instead of passing silently.
                    throw new NotImplementedException(string.Format("Case for {0} not implemented", currentState));
                case AutoAttackState.Idle:
                    return StateStatus.Done;
                case AutoAttackState.AttackBegin:
                    return StateStatus.Done;
                case AutoAttackState.Attack:
                    // Stamps the attack so AttackEnd can enforce a minimum visible attack time.
                    m_lastAutoAttackTime = Time.time;
                    return StateStatus.Done;
                case AutoAttackState.AttackEnd:
                    // Holds until MinAttackTime has passed since Attack and no alive unit is still
                    // in a blocking attack or cast animation. Example: with MinAttackTime 1 and
                    // Attack at t=10, a call at t=10.6 stays InProgress.
                    if (Time.time - m_lastAutoAttackTime < BattleSettings.Timers.MinAttackTime ||
                        IsAnyUnitAttack())
                    {
                        return StateStatus.InProgress;
                    }
                    m_autoAttackEndTime = Time.time;
                    return StateStatus.Done; 
                case AutoAttackState.ReflectionBegin:
                    // Recomputed on every call while waiting. Reflected effects on both sides are
                    // checked, because the auto attack involves both.
                    m_waitReflectionDelay =
                        m_arenaMain.HasReflectedEffects(UnitSide.Agressor) ||
                        m_arenaMain.HasReflectedEffects(UnitSide.Defender);
                    // Without reflected effects the state ends at once; with them it waits until
                    // no living unit is animating or playing its swap effect.
                    if (!m_waitReflectionDelay || IsAllUnitsIdle())
                    {
                        return StateStatus.Done;
                    }
                    return StateStatus.InProgress;
                case AutoAttackState.Reflection:
                    // Timed from m_autoAttackEndTime, so time already spent in ReflectionBegin
                    // counts toward AutoAttackReflectionRoundTime.
                    if (!m_waitReflectionDelay || Time.time - m_autoAttackEndTime > BattleSettings.Timers.AutoAttackReflectionRoundTime)
                    {
                        return StateStatus.Done;                        
                    }
                    return StateStatus.InProgress;
                case AutoAttackState.NextTurn:
                    return StateStatus.Done; 
            }
        }

        public StateStatus Update(RoundState currentState)
        {
            switch (currentState)
            {
                default:
                    throw new NotImplementedException(string.Format("Case for {0} not implemented", currentState));
                case RoundState.RoundBegin:
                    // Resets the sentinel so the first actions state of the round computes its
                    // camera duration fresh.
                    m_abilityCameraDuration = float.NaN;
                    return StateStatus.Done;

                case RoundState.AutoAttackBegin:
                    // The auto-attack camera task is issued here only in round 1; in other rounds
                    // this case issues none.
                    if (m_roundSystem.RoundNumber == 1)
                    {
                        m_arenaMain.TweenCamController.ExecuteTask("Auto Attack");
                    }
                    return StateStatus.Done; 

                case RoundState.AutoAttack:
                    return StateStatus.Done;

                case RoundState.AutoAttackEnd:
                    return StateStatus.Done;

                case RoundState.AutoAttackToDecision:
                    return StateStatus.Done;

                case RoundState.DecisionBegin:
                    // Decision start shows the swap arrows and enables controls; PlayerTurn below
                    // reverses both.
                    SetSwapPanelActive(true);
                    m_arenaMain.SetControllsActive(true);
                    m_arenaMain.TweenCamController.ExecuteTask("Decision Start");
                    return StateStatus.Done;

                case RoundState.PlayerTurn:
                    SetSwapPanelActive(false);
                    m_arenaMain.SetControllsActive(false);
                    m_arenaMain.TweenCamController.ExecuteTask("Decision End");
                    return StateStatus.Done;

                case RoundState.PlayerTurnEnd:
                    m_abilityCameraDuration = float.NaN;
                    return StateStatus.Done;

                case RoundState.PlayerActions:
                    // Computed once per actions state: the last ability user's camera duration, or
                    // the default when no user is recorded.
                    if (float.IsNaN(m_abilityCameraDuration))
                    {
                        var unit = m_arenaMain.LastAbilityUser;
                        m_abilityCameraDuration = unit == null 
                            ? BattleSettings.Timers.DefaultSpecialAbilityCameraDuration 
                            : unit.SpecialAbility.AbilityData.CameraDuration;
                    }

                    // All four conditions must hold: the minimum attack time, a finished hero
                    // ability coroutine, no blocking attack animation and the elapsed ability
                    // camera time. Example: MinAttackTime 1 and a camera duration of 2.5 keep the
                    // state InProgress for at least 2.5 s.
                    if (StateDuration >= BattleSettings.Timers.MinAttackTime &&
                        !m_arenaMain.UseHeroAbilityCoroutinePlaying &&
                        !IsAnyUnitAttack() &&
						StateDuration >= m_abilityCameraDuration)
                    {
                        return StateStatus.Done;
                    }
                    return StateStatus.InProgress;

                case RoundState.PlayerActionsEnd:
                    // Fixed pause after the ability before the reflection states start.
                    if (StateDuration >= BattleSettings.Timers.DelayAfterAbility)
                    {
                        return StateStatus.Done;
                    }
                    return StateStatus.InProgress;

                case RoundState.PlayerReflectionBegin:
                    // After the player's actions, only the aggressor side's reflected effects are
                    // checked.
                    m_waitReflectionDelay = m_arenaMain.HasReflectedEffects(UnitSide.Agressor);
                    if (!m_waitReflectionDelay || IsAllUnitsIdle())
                    {
                        return StateStatus.Done;
                    }
                    return StateStatus.InProgress;

                case RoundState.PlayerReflection:
                    // Unlike the auto-attack reflection, this delay counts from the start of this
                    // state.
                    if (!m_waitReflectionDelay || StateDuration > BattleSettings.Timers.ReflectionAfterSpecialTime)
                    {
                        return StateStatus.Done;
                    }
                    return StateStatus.InProgress;

                case RoundState.AiTurn:
                    return StateStatus.Done;

                case RoundState.AiTurnEnd:
                    // Resets the camera sentinel before the AI's actions, as PlayerTurnEnd does
                    // for the player's.
                    m_abilityCameraDuration = float.NaN;
                    return StateStatus.Done;

                case RoundState.AiActions:

                    if (float.IsNaN(m_abilityCameraDuration))
                    {
                        var unit = m_arenaMain.LastAbilityUser;
                        m_abilityCameraDuration = unit == null 
                            ? BattleSettings.Timers.DefaultSpecialAbilityCameraDuration 
                            : unit.SpecialAbility.AbilityData.CameraDuration;
                    }

                    // Once the state has lasted AutoAttackCamera plus MinAttackTime, the follow-up
                    // camera starts. It uses the plain auto-attack view when no alive unit on
                    // either side stands on a glyph; otherwise it uses the glyph view, which also
                    // flags GlyphActivation to wait.
                    if (!m_cameraAfterAiAttackStarted && StateDuration >= BattleSettings.Timers.AutoAttackCamera + BattleSettings.Timers.MinAttackTime)
                    {
                        m_cameraAfterAiAttackStarted = true;
                        if (GetGlyphCount(UnitSide.Agressor) == 0 && GetGlyphCount(UnitSide.Defender) == 0)
                        {
                            m_arenaMain.TweenCamController.ExecuteTask("Auto Attack");
                        }
                        else
                        {
                            m_arenaMain.TweenCamController.ExecuteTask("Glyph Activate");
                            m_waitForGlyphActivation = true;
                        }
                    }

                    // Same completion rule as the player actions, without the hero coroutine
                    // check.
                    if ( StateDuration >= BattleSettings.Timers.MinAttackTime && 
                        !IsAnyUnitAttack() && 
                        StateDuration >= m_abilityCameraDuration)
                    {
                        // If the state finishes before the camera threshold, the same camera
                        // choice is made here instead, so each completed AiActions issues it
                        // exactly once. The flag is then cleared for the next AI turn.
                        if (!m_cameraAfterAiAttackStarted)
                        {
                            if (GetGlyphCount(UnitSide.Agressor) == 0 && GetGlyphCount(UnitSide.Defender) == 0)
                            {
                                m_arenaMain.TweenCamController.ExecuteTask("Auto Attack");
                            }
                            else
                            {
                                m_arenaMain.TweenCamController.ExecuteTask("Glyph Activate");
                                m_waitForGlyphActivation = true;
                            }
                        }
                        m_cameraAfterAiAttackStarted = false;
                        return StateStatus.Done;
                    }
                    return StateStatus.InProgress;

                case RoundState.AiActionsEnd:
                    if (StateDuration >= BattleSettings.Timers.DelayAfterAbility)
                    {
                        return StateStatus.Done;
                    }
                    return StateStatus.InProgress;

                case RoundState.AiReflectionBegin:
                    // Waits for any unit position change to finish before looking at reflected
                    // effects.
                    if (m_arenaMain.ChangeUnitPositionCoroutinePlaying)
                    {
                        return StateStatus.InProgress;
                    }
                    // After the AI's actions, only the defender side's reflected effects are
                    // checked.
                    m_waitReflectionDelay = m_arenaMain.HasReflectedEffects(UnitSide.Defender);
                    if (!m_waitReflectionDelay || IsAllUnitsIdle())
                    {
                        return StateStatus.Done;
                    }
                    return StateStatus.InProgress;

                case RoundState.AiReflection:
                    if (!m_waitReflectionDelay || StateDuration > BattleSettings.Timers.ReflectionAfterSpecialTime)
                    {
                        return StateStatus.Done;
                    }
                    return StateStatus.InProgress;

                case RoundState.DecisionEnd:
                    // One list of alive units serves both the status-effect wait and the glyph
                    // effects below.
                    var aliveUnits = m_battlefield.GetAliveUnits();
                    {
                        bool needWait = false;
                        // If any alive unit has poison, ignite or shock, the state is held until
                        // RoundEndDelay has passed; otherwise it goes on at once.
                        foreach (var unit in aliveUnits)
                        {
                            if (unit.HasCondition(UnitCondition.Poison) ||
                                unit.HasCondition(UnitCondition.Ignite) ||
                                unit.HasCondition(UnitCondition.Shock))
                            {
                                needWait = true;
                                break;
                            }
                        }
                        if (needWait)
                        {
                            if (StateDuration < BattleSettings.Timers.RoundEndDelay)
                            {
                                return StateStatus.InProgress;
                            }
                        }
                    }
                    // Runs only on the call that returns Done, so each glyph effect is shown once.
                    // A glyph that matches the standing unit's race shows activation and charge;
                    // any other glyph shows removal.
                    foreach (var unit in aliveUnits)
                    {
                        var glyph = unit.Cell.Glyph;
                        if (glyph == null)
                        {
                            continue;
                        }
                        if (glyph.Race == unit.UnitData.Race)
                        {
                            glyph.View.ShowActivationEffect();
                            glyph.View.ShowChargeEffect(unit.Cell.Side, unit.Cell.Position);
                        }
                        else
                        {
                            glyph.View.ShowRemoveEffect();
                        }
                    }
                    return StateStatus.Done;

                case RoundState.GlyphActivation:
                    // Only when AiActions chose the glyph camera: it waits Glyph.ActivationDelay
                    // from this state's start, then switches the camera back to the auto-attack
                    // view.
                    if (m_waitForGlyphActivation)
                    {
                        if (StateDuration < BattleSettings.Glyph.ActivationDelay)
                        {
                            return StateStatus.InProgress;
                        }
                        m_arenaMain.TweenCamController.ExecuteTask("Auto Attack");
                        m_waitForGlyphActivation = false;
                    }
                    return StateStatus.Done;

                case RoundState.RoundEnd:
                    // Fixed delay before the round ends.
                    if (StateDuration >= BattleSettings.Timers.RoundEndDelay)
                    {
                        return StateStatus.Done;
                    }
                    return StateStatus.InProgress;
            }
        }

        /// <summary>
        /// True when some alive unit of the side stands on a glyph of its own race.
        /// </summary>
        bool IsAnyGlyphMatchUnitRace(UnitSide side)
        {
            foreach (var unit in m_battlefield.GetAliveUnits(side))
            {
                if (unit.Cell.HasGlyph && unit.Cell.Glyph.Race == unit.UnitData.Race)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts the side's alive units that stand on any glyph, whatever its race; AiActions only
        /// tests the count against zero.
        /// </summary>
        int GetGlyphCount(UnitSide side)
        {
            int count = 0;
            foreach (var unit in m_battlefield.GetAliveUnits(side))
            {
                if (unit.Cell.HasGlyph)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// The time stamp is taken before ArenaMain is notified, so every StateDuration check in
        /// the new state measures from this moment.
        /// </summary>
        void OnRoundStateChanged(RoundState currentState)
        {
            m_stateStartTime = Time.time;
            m_arenaMain.OnRoundSystemStateChanged(currentState);
        }

        void OnSetNextGlyph(IUnit caster, UnitRace glyphRace, int roundNumber)
        {
            // Only a glyph cast by an aggressor unit gets the transition effect; a null caster is
            // ignored.
            if (caster == null || caster.Side != UnitSide.Agressor)
            {
                return;
            }
            GlyphTransitionUpEffect.createEffect(caster.Side, caster.Cell.Position, glyphRace, roundNumber);
        }

        /// <summary>
        /// Arrow l1 joins Left and Center, l2 joins Left and Right and l3 joins Center and Right,
        /// as the swap option matching below shows. An arrow is hidden if either end unit is
        /// stunned. Otherwise it is Bad with units at both ends, directional with a unit at one
        /// end, and hidden with none.
        /// </summary>
        private void SetSwapPanelActive(bool active)
        {
            if (!active)
            {
                m_arenaMain.SwapArrowPanel.Hide(false);
                return;
            }

            SwapArrowMode l1 = SwapArrowMode.Hide;
            SwapArrowMode l2 = SwapArrowMode.Hide;
            SwapArrowMode l3 = SwapArrowMode.Hide;

            ICell cellPos1 = m_battlefield.GetCell(UnitSide.Agressor, UnitPos.Left);
            ICell cellPos2 = m_battlefield.GetCell(UnitSide.Agressor, UnitPos.Center);
            ICell cellPos3 = m_battlefield.GetCell(UnitSide.Agressor, UnitPos.Right); 

            // A cell counts only when it holds a unit that is not dead.
            bool hasUnit1 = !cellPos1.IsEmpty && !cellPos1.Unit.IsDead;
            bool hasUnit2 = !cellPos2.IsEmpty && !cellPos2.Unit.IsDead;
            bool hasUnit3 = !cellPos3.IsEmpty && !cellPos3.Unit.IsDead;

            bool stun1 = hasUnit1 && cellPos1.Unit.HasCondition(UnitCondition.Stun);
            bool stun2 = hasUnit2 && cellPos2.Unit.HasCondition(UnitCondition.Stun);
            bool stun3 = hasUnit3 && cellPos3.Unit.HasCondition(UnitCondition.Stun);

            // For l1, a lone Left unit gives BadRight and a lone Center unit gives BadLeft. The
            // other arrows follow the same pattern: a lone unit at the left end gives the Right
            // variant, and a lone unit at the right end gives the Left variant.
            if (stun1 || stun2)
            {
                l1 = SwapArrowMode.Hide;
            }
            else if (hasUnit1)
            {
                if (hasUnit2)
                {
                    l1 = SwapArrowMode.Bad;
                }
                if (!hasUnit2)
                {
                    l1 = SwapArrowMode.BadRight;
                }
            }
            else if (!hasUnit1)
            {
                if (hasUnit2)
                {
                    l1 = SwapArrowMode.BadLeft;
                }
            }
            if (stun1 || stun3)
            {
                l2 = SwapArrowMode.Hide;
            }
            else
            {
                if (hasUnit1)
                {
                    if (hasUnit3)
                    {
                        l2 = SwapArrowMode.Bad;
                    }
                }
                if (hasUnit1 && !hasUnit3) 
                {
                    l2 = SwapArrowMode.BadRight;
                }
                if (hasUnit3 && !hasUnit1) {
                    l2 = SwapArrowMode.BadLeft;
                }
            }

            if (stun2 || stun3)
            {
                l3 = SwapArrowMode.Hide;
            }
            else
            {
                if (hasUnit3)
                {
                    if (hasUnit2)
                    {
                        l3 = SwapArrowMode.Bad;
                    }
                }
                if (hasUnit3 && !hasUnit2)
                {
                    l3 = SwapArrowMode.BadLeft;
                }
                if (hasUnit2 && !hasUnit3)
                {
                    l3 = SwapArrowMode.BadRight;
                }
            }

            // Only the leading run of options whose score equals options[0]'s is applied, so this
            // relies on GetOptions putting the best scores first. Example: scores 5, 5, 2 upgrade
            // the arrows for the first two swaps, and the third is ignored.
            var options = m_swapAi.GetOptions(UnitSide.Agressor, m_battlefield.GetAllCells());
            // With no option, or no positive gain, every arrow keeps its Bad or hidden mode.
            if (options.Length == 0 || options[0].DeltaScore <= 0)
            {
                m_arenaMain.SwapArrowPanel.Show(l1, l2, l3);
                return;
            }

            int deltaScore = options[0].DeltaScore;

            for (int i = 0; i < options.Length; i++)
            {
                var option = options[i];
                if (option.DeltaScore != deltaScore)
                {
                    break;
                }

                // Upgrades a Bad mode to Good and keeps its direction; hidden arrows stay hidden.
                if (option.UnitPos1 == UnitPos.Left && option.UnitPos2 == UnitPos.Center ||
                    option.UnitPos1 == UnitPos.Center && option.UnitPos2 == UnitPos.Left)
                {
                    if (l1 == SwapArrowMode.Bad) l1 = SwapArrowMode.Good;
                    if (l1 == SwapArrowMode.BadLeft) l1 = SwapArrowMode.GoodLeft;
                    if (l1 == SwapArrowMode.BadRight) l1 = SwapArrowMode.GoodRight;
                }

                if (option.UnitPos1 == UnitPos.Left && option.UnitPos2 == UnitPos.Right ||
                    option.UnitPos1 == UnitPos.Right && option.UnitPos2 == UnitPos.Left)
                {
                    if (l2 == SwapArrowMode.Bad) l2 = SwapArrowMode.Good;
                    if (l2 == SwapArrowMode.BadLeft) l2 = SwapArrowMode.GoodLeft;
                    if (l2 == SwapArrowMode.BadRight) l2 = SwapArrowMode.GoodRight;
                }

                if (option.UnitPos1 == UnitPos.Right && option.UnitPos2 == UnitPos.Center ||
                    option.UnitPos1 == UnitPos.Center && option.UnitPos2 == UnitPos.Right)
                {
                    if (l3 == SwapArrowMode.Bad) l3 = SwapArrowMode.Good;
                    if (l3 == SwapArrowMode.BadLeft) l3 = SwapArrowMode.GoodLeft;
                    if (l3 == SwapArrowMode.BadRight) l3 = SwapArrowMode.GoodRight;
                }
            }

            m_arenaMain.SwapArrowPanel.Show(l1, l2, l3);
        }

        bool IsAnyUnitAttack()
        {
            // True when either side has a unit whose attack or cast animation must still be waited
            // for.
            return GetAttacker(UnitSide.Agressor) != null || GetAttacker(UnitSide.Defender) != null;
        }

        /// <summary>
        /// Returns the first alive unit of the side that plays an attack or cast animation and
        /// either cannot have it interrupted or is playing an ability. The foreach casts each unit
        /// to Unit, so any other IUnit implementation throws.
        /// </summary>
        IUnit GetAttacker(UnitSide side)
        {
            foreach (Unit unit in m_battlefield.GetAliveUnits(side))
            {
                if (unit.AnimPlayer.PlayingAnim == null)
                {
                    continue;
                }
                switch (unit.AnimPlayer.PlayingAnim.Value)
                {
                    case UnitAnim.Attack:
                    case UnitAnim.Attack2:
                    case UnitAnim.Attack3:
                    case UnitAnim.Cast:
                    case UnitAnim.Cast2:
                        break;
                    default:
                        continue;
                }
                if (!unit.Behaviour.CanInterruptPlayingAnimation || unit.AbilityPlaying)
                {
                    return unit;
                }
            }
            return null;
        }

        /// <summary>
        /// return true если у всех (не мертвых) юнитов партии нет проигрываемых анимаций и нет таймеров (ожидающих дальнего удара,
        /// эффекта от смены позиции юнита и т.д.)
        /// </summary>
        bool IsAllUnitsIdle()
        {
            // Units are read from the battlefield on each call. Dead units are skipped, and a list
            // with no living units counts as idle.
            var allUnits = m_battlefield.GetAllUnits();
            foreach (Unit unit in allUnits)
            {
                if (unit.IsDead)
                {
                    continue;
                }
                // A unit is idle when it plays nothing or Idle and its swap effect has stopped.
                // Any other animation, or a playing swap effect, ends the check with false.
                if (unit.AnimPlayer.PlayingAnim == null || unit.AnimPlayer.PlayingAnim.Value == UnitAnim.Idle)
                {
                    if (!unit.Behaviour.SwapEffect.IsPlaying)
                    {
                        continue;
                    }
                }
                return false;
            }
            return true;
        }

        public void Dispose()
        {
            // The null check makes a second Dispose do nothing.
            if (m_roundSystem == null)
            {
                return;
            }

            // Removing the handlers stops the round system from calling into this view. Update
            // must not be called afterward, because it uses the cleared references.
            m_roundSystem.StateChanged -= OnRoundStateChanged;
            m_roundSystem.NextGlyphSetted -= OnSetNextGlyph;
            m_roundSystem = null;
            m_battlefield = null;
            m_arenaMain = null;
        }
    }
}
