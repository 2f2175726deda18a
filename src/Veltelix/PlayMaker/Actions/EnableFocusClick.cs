/*
 * Sets the focus widget's ClickEnabled flag from enable, then finishes. If no FocusWidget is
 * available, the value is dropped without a log.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("")]
    public class EnableFocusClick : FsmStateAction
    {
        [RequiredField]
        public FsmBool enable;

        public override void Reset()
        {
            enable = true;
        }

        public override void OnEnter()
        {
            FocusWidget widget = EoUIRoot.@get<FocusWidget>();
            if (widget != null)
            {
                widget.ClickEnabled = enable.Value;
            }
            Finish();
        }
    }
}
