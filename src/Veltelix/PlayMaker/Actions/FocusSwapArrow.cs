/*
 * Focuses the battle swap arrow for a unit position with the focus widget. A click on the effect
 * emulates a click on that arrow and hides the effect. Focus is tried on entry when delay is near
 * zero, and otherwise on updates after delay seconds of frame time. The action finishes on the
 * first success; a missing arena or arrow means another try on the next update.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Veltelix.BattleLogic;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("")]
    public class FocusSwapArrow : FsmStateAction
    {
        public UnitPos position;

        public float scale = 1f;
        private float delay;
        public bool blackout = true;
        public Vector2 offset = Vector2.zero;
        public FocusEffectType type = FocusEffectType.Push3;

        private float m_timeLeft;
        

        public override void Reset()
        {
            scale = 1f;
            delay = 0f;
            blackout = true;
            offset = Vector2.zero;
        }

        public override void OnEnter()
        {
            if (delay <= 1e-05f && Focus())
                Finish();
            m_timeLeft = delay;
        }


        public override void OnUpdate()
        {
            // Counts down by frame time: with delay 0.5 at 60 fps, about 30 updates pass before
            // the first attempt.
            if (m_timeLeft >= 0.0f)
                m_timeLeft -= Time.deltaTime;

            if (m_timeLeft < 0.0f && Focus())
                Finish();
        }

        public override string ErrorCheck()
        {
            if (scale < 0f) return "Scale less then zero";
            if (delay < 0f) return "Delay less then zero";
            return null;
        }

        private bool Focus()
        {
            if (global::Battle.arenaMain == null)
                return false;

            ArenaMain arena = global::Battle.arenaMain;
            
            // Left stays the default for any position other than the three handled.
            Tag_UIForm arrowTag = Tag_UIForm.SwapArrow_Left;
            switch (position)
            {
                case UnitPos.Left:
                    arrowTag = Tag_UIForm.SwapArrow_Left;
                    break;
                case UnitPos.Center:
                    arrowTag = Tag_UIForm.SwapArrow_Center;
                    break;
                case UnitPos.Right:
                    arrowTag = Tag_UIForm.SwapArrow_Right;
                    break;
            }
            SwapArrowWidget2 arrow = global::GameTags.Get<Tag_UIForm, SwapArrowWidget2>
                (arena.SwapArrowPanel, arrowTag);
            
            if (arrow == null)
                return false;

            FocusWidget widget = EoUIRoot.@get<FocusWidget>();
            widget.show(UIWindow.WindowMode.Animated);
            FocusEffect effect = widget.SetGameObject(arrow.gameObject, type, null);
            if (effect)
            {
                effect.SetScale(scale);
                effect.BlackoutEnabled = blackout;
                // The closure captures this arrow and this effect, so the click acts on the arrow
                // and hides the same effect.
                effect.onClick = delegate
                {
                    arrow.EmulateClick();
                    effect.Hide();
                };
            }
            return true;
        }
    }
}
