/*
 * Asks the hero AI of the side stored in the FSM int variable heroSide to use an ability on a unit
 * position, then sends onSuccess or onFail. The position is a fixed inspector choice, the cell of
 * a boss among that side's active units, or the cell of a random active unit.
 */
using System;
using Veltelix.BattleLogic;
using HutongGames.PlayMaker;
using UnityEngine;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords AI")]
    [Tooltip("")]
    public class AiTryUseAbility : FsmStateAction
    {
        public enum Mode
        {
            SelectedPosition,
            RandomPosition,
            Boss
        }

        public Mode mode;
        public UnitPos position = UnitPos.Center;

        public FsmEvent onSuccess;
        public FsmEvent onFail;

        public override void OnEnter()
        {
            // heroSide holds a UnitSide as an int; a value matching neither Agressor nor Defender
            // leaves ai null and ends in onFail.
            UnitSide heroSide = (UnitSide)Fsm.Variables.GetFsmInt("heroSide").Value;
            HeroAi ai = null;
            switch (heroSide)
            {
                case UnitSide.Agressor:
                    ai = global::Battle.arenaMain.Agressor.Ai;
                    break;
                case UnitSide.Defender:
                    ai = global::Battle.arenaMain.Defender.Ai;
                    break;
            }

            UnitPos? unitPosition = null;
            var activeUnits = global::Battle.arenaMain.Battlefield.GetActiveUnits(heroSide);
            switch (mode)
            {
                case Mode.SelectedPosition:
                    unitPosition = position;
                    break;
                case Mode.Boss:
                    // If several bosses are active, the last one in the list wins; with none, the
                    // position stays null and onFail follows.
                    foreach (var unit in activeUnits)
                    {
                        if (unit.Variation == UnitVariation.Boss)
                        {
                            unitPosition = unit.Cell.Position;
                        }
                    }
                    break;
                case Mode.RandomPosition:
                    // Range with int arguments excludes the upper bound, so with 3 units index is
                    // 0, 1 or 2; with 0 units the index goes unused.
                    int index = UnityEngine.Random.Range(0, activeUnits.Count);
                    if (activeUnits.Count > 0)
                    {
                        unitPosition = activeUnits[index].Cell.Position;
                    }
                    break;
                default:
                    Debug.LogError(String.Format("Case for {0} not implemented", mode));
                    break;
            }

            if (unitPosition != null && ai != null && ai.TryUseAbility(unitPosition.Value))
            {
                Fsm.Event(onSuccess);
            }
            else
            {
                Fsm.Event(onFail);
            }
        }
    }
}
