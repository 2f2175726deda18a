/*
 * Waits until the online-and-authorized status equals isConnected and sends onCompleted on each
 * update where it matches. Otherwise, if that option is enabled, it finishes once it is the
 * state's only active action.
 */
using HutongGames.PlayMaker;
using Logic;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords GameLogic")]
    [Tooltip("")]
    public class WaitConnectionStatus : FsmStateAction
    {
        public FsmEvent onCompleted;

        public bool isConnected;

        public bool finishWhenNoOtherActionsLeft;

        public override void OnUpdate()
        {
            if (OnlineStatus.isOnlineAndAuthorized == isConnected)
            {
                base.Fsm.Event(onCompleted);
            }
            else if (finishWhenNoOtherActionsLeft && base.Fsm.ActiveState.ActiveActions.Count == 1 && base.Fsm.ActiveState.ActiveAction == this)
            {
                Finish();
            }
        }
    }
}
