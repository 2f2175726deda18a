/*
 * Sets the static BoosterBehaviour.InputEnabled flag from enable on entering the state and
 * finishes at once; Reset defaults enable to true.
 */
using HutongGames.PlayMaker;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("")]
    public class EnableBoosterInput : FsmStateAction
    {
        [Tooltip("Set to True to enable, False to disable.")]
        [RequiredField]
        public FsmBool enable;

        public override void Reset()
        {
            enable = true;
        }

        public override void OnEnter()
        {
            BoosterBehaviour.InputEnabled = enable.Value;
            Finish();
        }
    }
}
