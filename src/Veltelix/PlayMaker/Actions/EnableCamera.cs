/*
 * Sets GameTutorial.CameraLocked to the inverse of enable, then finishes, so enable true clears
 * the lock flag and false sets it.
 */
using HutongGames.PlayMaker;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("")]
    public class EnableCamera : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Set to True to enable, False to disable.")]
        public FsmBool enable;

        public override void Reset()
        {
            enable = true;
        }

        public override void OnEnter()
        {
            GameTutorial.CameraLocked = !enable.Value;
            Finish();
        }
    }
}
