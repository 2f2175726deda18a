/*
 * Focuses a UI form tag or a UI widget tag, chosen by mode, through the matching manager's Focus
 * call with offset, effect type, hide-on-any-click, blackout and scale. The focus is held back
 * while the task manager reports a ShowWindowTask. Once the focus call is made, the action
 * finishes.
 */
using HutongGames.PlayMaker;

using UnityEngine;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("")]
    public class FocusUIWidget : FsmStateAction
    {
        public enum Mode
        {
            Form,
            Widget
        }

        public Mode mode;

        public Tag_UIForm button = Tag_UIForm.BattleBriefing_StartBattle;

        public Tag_UIWidget widget = Tag_UIWidget.Resource_GoldLabel;

        public FocusEffectType type = FocusEffectType.Default;

        public float scale = 1;
        private float delay;

        public bool hideOnAnyClick;
        public bool blackout = true;

        public Vector2 offset = Vector2.zero;

        private float m_timeLeft;

        public override void Reset()
        {
            button = Tag_UIForm.BattleBriefing_StartBattle;
            widget = Tag_UIWidget.Resource_GoldLabel;
            mode = Mode.Form;
            scale = 1f;
            delay = 0f;
            offset = Vector2.zero;
            blackout = true;
        }

        public override void OnEnter()
        {
            // If a ShowWindowTask exists on entry, the action stays active and OnUpdate retries
            // the same check every frame.
            if (delay <= 1e-05f && !GameCore.Session.TaskManager.hasTaskOfType<Logic.ShowWindowTask>(false))
            {
                switch (mode)
                {
                    // Only the field matching mode is used: button for Form, widget for Widget.
                    case Mode.Form: EoUIRoot.uiFormManager.Focus(button, offset, type, hideOnAnyClick, blackout, scale); break;
                    case Mode.Widget: EoUIRoot.uiWidgetManager.Focus(widget, offset, type, hideOnAnyClick, blackout, scale); break;
                }
                Finish();
            }
            m_timeLeft = delay;
        }


        public override void OnUpdate()
        {
            // The timer keeps decreasing even while a window task blocks focus, so once the delay
            // has passed only the task check gates the focus.
            m_timeLeft -= Time.time;
            if (m_timeLeft < 0 && !GameCore.Session.TaskManager.hasTaskOfType<Logic.ShowWindowTask>(false))
            {
                m_timeLeft = 0;
                switch (mode)
                {
                    case Mode.Form: EoUIRoot.uiFormManager.Focus(button, offset, type, hideOnAnyClick, blackout, scale); break;
                    case Mode.Widget: EoUIRoot.uiWidgetManager.Focus(widget, offset, type, hideOnAnyClick, blackout, scale); break;
                }
                Finish();
            }
        }

        public override string ErrorCheck()
        {
            if (scale < 0) return "Scale less then zero";
            if (delay < 0) return "Delay less then zero";
            return null;
        }
    }
}
