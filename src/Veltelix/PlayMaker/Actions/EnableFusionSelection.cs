/*
 * Writes enabled into the static UnitTableWindowBase.selectionEnabled on entering the state and
 * finishes, so the value persists after the state ends.
 */
using HutongGames.PlayMaker;

using UnityEngine;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("")]
    public class EnableFusionSelection : FsmStateAction
    {
        public enum Mode
        {
            Form,
            Widget
        }

        public bool enabled = true;

        public override void Reset()
        {

            enabled = true;
        }


        public override void OnEnter()
        {
            UnitTableWindowBase.selectionEnabled = enabled;
            Finish();
        }

        /// <summary>
        /// Reports no editor error for any setting.
        /// </summary>
        public override string ErrorCheck()
        {
            return null;
        }
    }
}
