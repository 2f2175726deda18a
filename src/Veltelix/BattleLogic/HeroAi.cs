/*
 * Chooses a hero's battle action, spending one mana for each non-null action returned. Process
 * first starts the optional PlayMaker behaviour. It then returns any action queued by TryUseSwap,
 * TryUseCharge or TryUseAbility, whose mana was already paid. Otherwise it tries, in order, a
 * skip, a swap, the ability of a charged unit, and finally the ability of a randomly picked unit.
 * A queued action is handed out only by the next Process call.
 */
namespace Veltelix.BattleLogic
{
    using System;

    public class HeroAi
    {
        /// <summary>
        /// The seed is the current millisecond divided by 3, so only 334 distinct seeds (0 to 333)
        /// can occur.
        /// </summary>
        private static readonly Random s_random = new Random(DateTime.Now.Millisecond/3);

        private IBattlefield   m_battlefield;
        private IHero          m_hero;
        private PlayMakerFSM   m_behaviour;
        /// <summary>
        /// Holds at most one queued action; a later successful Try call replaces it after spending
        /// its own mana.
        /// </summary>
        private IHeroAction    m_nextAction;
        private SwapAi         m_swapAi = new SwapAi();

        public PlayMakerFSM Behaviour
        {
            get { return m_behaviour; }
            set { m_behaviour = value; }
        }

        public HeroAi(IHero                 hero,
                      IBattlefield          battlefield  )
        {
            m_hero = hero;
            m_battlefield = battlefield;
        }

        public IHeroAction Process()
        {
            if (!BattleViewContainer.Mock && m_behaviour != null)
            {
                m_behaviour.FsmVariables.GetFsmInt("heroSide").Value = (int)m_hero.Side;
                m_behaviour.Fsm.Event("Start");
            }

            if (m_nextAction != null)
            {
                // Returned before the mana check because its mana was already deducted when it was
                // queued.
                var result = m_nextAction;
                m_nextAction = null;
                return result;
            }

            //hero can't use his ability
            if (m_hero.Mana < 1)
                return null;

            var aliveUnits = m_battlefield.GetAliveUnits(m_hero.Side);
            var activeUnits = m_battlefield.GetActiveUnits(m_hero.Side);

            //no active units, backup alive untis exist
            if (aliveUnits.Count != 0 && activeUnits.Count == 0)
            {
                // Skipping a turn also costs one mana.
                m_hero.Mana -= 1;
                return HeroActions.GetSkipTurn(m_hero);
            }

            //game over (no alive units)
            if (aliveUnits.Count == 0)
                throw new ArgumentException("Game is over");

            //active units swap
            if (activeUnits.Count > 1)
            { 
                var swapOption = m_swapAi.SelectOption(m_hero.Side, m_battlefield.GetAllCells());

                if (swapOption != null)
                {
                    m_hero.Mana -= 1;
                    return HeroActions.GetSwap(m_hero, swapOption.UnitPos1, swapOption.UnitPos2);
                }
            }

            IUnit specialAbilityTarget = null;

            for (int i = 0; i < activeUnits.Count; ++i)
                if (activeUnits[i].Charge == UnitChargeState.Available)
                {
                    specialAbilityTarget = activeUnits[i];
                    break;
                }
            if (specialAbilityTarget == null)
            {
                // activeUnits is non-empty here, since the empty cases returned or threw above.
                // The upper bound of Next is exclusive.
                int targetIndex = s_random.Next(0, activeUnits.Count);
                specialAbilityTarget = activeUnits[targetIndex];

                if (specialAbilityTarget.SpecialAbility.AbilityData.IsSelfKill)
                {
                    // Among self-kill units, the one with the lowest NormalizedHealth is chosen.
                    // For example, a random pick at 0.8 is replaced by a unit at 0.3.
                    foreach (var unit in activeUnits)
                        if (unit.SpecialAbility.AbilityData.IsSelfKill &&
                            unit.NormalizedHealth < specialAbilityTarget.NormalizedHealth)
                        {
                            specialAbilityTarget = unit;
                        }
                }
            }

            // This also applies to a charged pick. If the self-kill unit is the only active unit,
            // the turn is skipped. Otherwise the ability waits until health drops to
            // MinHealthForSuicide or below, returning null with no mana spent.
            if (specialAbilityTarget.SpecialAbility.AbilityData.IsSelfKill)
            {
                if (activeUnits.Count == 1)
                {
                    m_hero.Mana -= 1;
                    return HeroActions.GetSkipTurn(m_hero);
                }

                if (specialAbilityTarget.NormalizedHealth > BattleSettings.Ai.MinHealthForSuicide)
                    return null;
            }

            m_hero.Mana -= 1;
            return HeroActions.GetSpecialAbility(m_hero, specialAbilityTarget.Cell.Position);
        }

        public bool TryUseSwap()
        {
            if (m_hero.Mana < 1)
                return false;

            var activeUnits = m_battlefield.GetActiveUnits(m_hero.Side);

            if (activeUnits.Count > 1)
            {
                var swapOption = m_swapAi.SelectOption(m_hero.Side, m_battlefield.GetAllCells());

                if (swapOption != null)
                {
                    m_hero.Mana -= 1;
                    m_nextAction = HeroActions.GetSwap(m_hero, swapOption.UnitPos1, swapOption.UnitPos2);
                    return true;
                }
            }

            return false;
        }

        public bool TryUseCharge()
        {
            if (m_hero.Mana < 1)
                return false;

            var activeUnits = m_battlefield.GetActiveUnits(m_hero.Side);

            for (int i = 0; i < activeUnits.Count; ++i)
            {
                if (activeUnits[i].Charge == UnitChargeState.Available)
                {
                    m_hero.Mana -= 1;
                    m_nextAction = HeroActions.GetSpecialAbility(m_hero, activeUnits[i].Cell.Position);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike TryUseCharge, this does not check the unit's charge; it only requires the cell to
        /// hold a living unit that is not stunned.
        /// </summary>
        public bool TryUseAbility(UnitPos unitPosition)
        {
            if (m_hero.Mana < 1)
                return false;
            var cell = m_battlefield.GetCell(m_hero.Side, unitPosition);

            if (cell.IsEmpty || cell.Unit.IsDead || cell.Unit.HasCondition(UnitCondition.Stun))
                return false;

            m_hero.Mana -= 1;
            m_nextAction = HeroActions.GetSpecialAbility(m_hero, cell.Position);
            return true;
        }
    }
}
