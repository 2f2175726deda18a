/*
 * A PlayMaker action that shows or hides a UI form tag, either once on entering the state or in
 * every late update when everyFrame is set. The three swap-arrow tags are looked up on the battle
 * arena's swap-arrow panel and toggled there instead of through the form manager. When no arena or
 * panel exists, the action simply finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("Activates/deactivates an UIButton.")]
    public class ActivateUIButton : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Check to activate, uncheck to deactivate UI Button.")]
        public FsmBool activate;

        [Tooltip("The UI Button to activate/deactivate.")]
        public Tag_UIForm button = Tag_UIForm.BattleBriefing_StartBattle;

        public bool everyFrame;

        public override void Reset()
        {
            activate = true;
            everyFrame = false;
        }

        private void DoActivateUIButton()
        {
            if (button == Tag_UIForm.SwapArrow_Left
                || button == Tag_UIForm.SwapArrow_Center
                || button == Tag_UIForm.SwapArrow_Right)
            {
                if (global::Battle.arenaMain == null || global::Battle.arenaMain.SwapArrowPanel == null)
                {
                    // Finishing here also stops the everyFrame repetition once the arena or its
                    // panel is gone.
                    Finish();
                    return;
                }
                SwapArrowWidget2 w = global::GameTags.Get<Tag_UIForm, SwapArrowWidget2>(global::Battle.arenaMain.SwapArrowPanel, button);
                // A tag missing from the panel is ignored silently, and the action carries on as
                // usual.
                if (w != null)
                {
                    w.SetRendererEnabled(activate.Value);
                    if (activate.Value)
                    {
                        w.Appear(false);
                    }
                    else
                    {
                        w.Disappear(true);
                    }
                }
            }
            else
            {
                if (activate.Value)
                    EoUIRoot.uiFormManager.Show(button);
                else
                    EoUIRoot.uiFormManager.Hide(button);
            }
        }

        public override void OnEnter()
        {
            DoActivateUIButton();

            // With everyFrame set, the action stays active and OnLateUpdate repeats the work each
            // frame.
            if (!everyFrame)
                Finish();
        }

        public override void OnLateUpdate()
        {
            if (everyFrame)
            {
                DoActivateUIButton();
            }
        }
    }
}
