/*
 * Sets a UI form's enabled state through uiFormManager.SetEnabled. It does this once on entering
 * and then finishes, or in every late update while the state is active when everyFrame is set.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("Enables/Disables an UIButton.")]
    public class EnableUIButton : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Set to True to enable, False to disable.")]
        public FsmBool enable;

        [Tooltip("The UI Button to enable/disable.")]
        public Tag_UIForm button = Tag_UIForm.BattleBriefing_StartBattle;

        public bool everyFrame;

        public override void Reset()
        {
            enable = true;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            // With everyFrame set, nothing happens on entry: the first apply comes in the first
            // late update, and the action never finishes itself.
            if (!everyFrame)
            {
                EoUIRoot.uiFormManager.SetEnabled(button, enable.Value);
                Finish();
            }
        }

        public override void OnLateUpdate()
        {
            if (everyFrame)
            {
                EoUIRoot.uiFormManager.SetEnabled(button, enable.Value);
            }
        }
    }
}
