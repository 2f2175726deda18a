/*
 * Opens or closes one of two UI windows, chosen by WindowType, once on entering the state, and
 * then finishes. Activating always plays the animated show and puts the window at local y 0.
 * Deactivating either hides the window with animation or, in ShowHide_ChangeYPos mode, leaves it
 * shown and moves it to local y 10000.
 */
using HutongGames.PlayMaker;

using UnityEngine;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("Activates/deactivates an UIWindow.")]
    public class ActivateUIWindow : FsmStateAction
    {
        public enum WindowType
        {
            Focus,
            PassiveAbility,
        }

        public enum Mode
        {
            OpenClose_ChangeComponent,
            ShowHide_ChangeYPos,
        }

        [Tooltip("The UI Window to activate/deactivate.")]
        public WindowType window;

        public Mode mode;
        
        [RequiredField]
        [Tooltip("Check to activate, uncheck to deactivate UI Window.")]
        public FsmBool activate;

        public override void OnEnter()
        {
            UIWindow uiWindow = null;

            switch (window)
            {
                case WindowType.Focus: uiWindow = EoUIRoot.@get<FocusWidget>(); break;
                case WindowType.PassiveAbility: uiWindow = EoUIRoot.@get<PassiveAbilityChangeWindow>(); break;
            }

            if (uiWindow != null)
            {
                // The position is copied, edited and written back because localPosition is a
                // struct property; x and z keep their values.
                Vector3 newPos = uiWindow.transform.localPosition;

                if (activate.Value)
                {
                    uiWindow.show(UIWindow.WindowMode.Animated);
                    newPos.y = 0;
                }
                else
                {
                    if (mode == Mode.OpenClose_ChangeComponent)
                    {
                        uiWindow.hide(UIWindow.WindowMode.Animated);
                    }
                    else if (mode == Mode.ShowHide_ChangeYPos)
                    {
                        newPos.y = 10000;
                    }
                }

                uiWindow.transform.localPosition = newPos;
            }
            else
            {
                // A window type not handled by the switch leaves uiWindow null, so the action only
                // logs an error.
                Debug.LogError("uiWindow == null, Type: " + window);
            }

            Finish();
        }
    }
}
