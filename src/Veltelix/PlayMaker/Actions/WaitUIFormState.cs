/*
 * Waits until the chosen UI form is active or inactive as configured. A match only sets
 * m_finished, so Finish runs on the next update, one update after the condition is seen. OnEnter
 * clears the flag so a rerun waits again.
 */
using HutongGames.PlayMaker;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("")]
    public class WaitUIFormState : FsmStateAction
    {
        public enum WindowState
        {
            Active,
            Inactive
        }

        public WaitUIFormState.WindowState state;

        public Tag_UIForm form = Tag_UIForm.PassiveAbility_Apply;

        private bool m_finished;

        public override void OnEnter()
        {
            m_finished = false;
        }

        public override void OnUpdate()
        {
            if (m_finished)
            {
                Finish();
                return;
            }
            bool flag = EoUIRoot.uiFormManager.IsActive(form);
            if ((state == WaitUIFormState.WindowState.Active && flag) || (state == WaitUIFormState.WindowState.Inactive && !flag))
            {
                m_finished = true;
            }
        }
    }
}
