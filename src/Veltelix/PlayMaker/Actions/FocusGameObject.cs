/*
 * Focuses a game object chosen by mode with the focus widget; the only mode, UnitBubble, targets
 * the sphere of UnitBubbleController.Last. Focus runs on entry when delay is near zero, and
 * otherwise on updates once the timer is negative. The action finishes on the first success.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using System;
using Logic;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("")]

    public class FocusGameObject : FsmStateAction
    {
        public enum Mode
        {
            UnitBubble
        }

        public Mode mode;
        public float scale = 1f;
        /// <summary>
        /// Private, so only Reset sets it here, to 0.
        /// </summary>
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
            // Once the timer is negative it stops decreasing, so every later update retries Focus.
            if (m_timeLeft >= 0.0f)
                m_timeLeft -= Time.time;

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
            GameObject gameObject = null;
            Action onClickAction = null;
            switch (mode)
            {
                case Mode.UnitBubble:
                    if (UnitBubbleController.Last == null)
                        return false;
                    // Auto-loot is pushed back to float.MaxValue as soon as a bubble exists; only
                    // the click handler below sets it back to 0.
                    LootManager.setAutoLootDelay(float.MaxValue);
                    gameObject = UnitBubbleController.Last.Sphere;
                    onClickAction = delegate {LootManager.setAutoLootDelay(0f); };
                    break;
                // Any other mode value leaves gameObject null, so the attempt fails.
                default:
                    break;
            }

            if (gameObject == null)
                return false;

            FocusWidget widget = EoUIRoot.@get<FocusWidget>();
            widget.show(UIWindow.WindowMode.Animated);
            FocusEffect effect = widget.SetGameObject(gameObject, type, null);
            if(effect)
            {
                effect.SetScale(scale);
                effect.BlackoutEnabled = blackout;
                effect.onClick = onClickAction;
            }
            return true;
        }
    }
}
