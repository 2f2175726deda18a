/*
 * Has the hero AI of the side named by the FSM int variable heroSide try a charge. It sends
 * onSuccess when TryUseCharge returns true, and onFail otherwise, including when the side is
 * neither Agressor nor Defender.
 */
using Veltelix.BattleLogic;
using HutongGames.PlayMaker;
using UnityEngine;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords AI")]
    [Tooltip("")]
    public class AiTryUseCharge : FsmStateAction
    {
        public FsmEvent onSuccess;
        public FsmEvent onFail;

        public override void OnEnter()
        {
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

            // The action does not call Finish; these events are its only outcome.
            if (ai != null && ai.TryUseCharge())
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
