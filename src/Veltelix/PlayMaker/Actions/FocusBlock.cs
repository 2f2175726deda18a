/*
 * Highlights a world grid block with the focus widget. The block is the first position for which
 * monoGetAvailablePosAt returns an object, taken from the one-step-to-close positions in GoldBlock
 * mode or from the available positions in BlueBlock mode. Focus is tried on entry when delay is
 * near zero, and otherwise on updates once the timer is negative. The action finishes on the first
 * success, and the effect's click is forwarded to MetagameLocation.EmulateClick.
 */
using HutongGames.PlayMaker;
using Logic;
using UnityEngine;
using WorldGridSharedTypes;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("")]
    public class FocusBlock : FsmStateAction
    {
        public enum Mode
        {
            GoldBlock,
            BlueBlock
        }

        public Mode mode;

        public float scale = 1f;
        /// <summary>
        /// Private, so only Reset sets it here; ErrorCheck rejects negative values.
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
            // The timer is set even after a successful focus, but a finished action gets no more
            // updates.
            m_timeLeft = delay;
        }


        public override void OnUpdate()
        {
            // A negative time left means the delay has passed, so the action retries the focus
            // on every update until it succeeds.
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
            GameObject monoBlock = null;
            GridItemPos? position = null;

            if (mode == Mode.GoldBlock)
            {
                // oneStepToClosePos is a delegate; while nothing is assigned to it, the attempt
                // fails and OnUpdate retries.
                if (WorldBlockWaveController.oneStepToClosePos == null)
                    return false;
				// Keys of the returned pairs are grid positions, and iteration order decides which
				// block gets focused.
				foreach(var iter in WorldBlockWaveController.oneStepToClosePos()) {
                    monoBlock = WorldBlockWaveController.monoGetAvailablePosAt(iter.Key.X, iter.Key.Y);
                    if(monoBlock != null) {
                        position = iter.Key;
                        break;
                    }
                }
            }
            else if (mode == Mode.BlueBlock)
            {
                if (WorldBlockWaveController.getAvailablePoisions == null)
                    return false;

                foreach (var iter in WorldBlockWaveController.getAvailablePoisions())
                {
                    monoBlock = WorldBlockWaveController.monoGetAvailablePosAt(iter.X, iter.Y);
                    if (monoBlock != null)
                    {
                        position = iter;
                        break;
                    }
                }
            }

            if (monoBlock == null)
                return false;

            FocusWidget focusWidget = EoUIRoot.@get<FocusWidget>();
            // position is non-null here, because it is always set together with a non-null
            // monoBlock.
            focusWidget.tempBuffer = position.Value;
            focusWidget.show(UIWindow.WindowMode.Animated);
            FocusEffect effect = focusWidget.SetGameObject(monoBlock, type,
                delegate { return WorldBlockWaveController.gridGetAt(position.Value.X, position.Value.Y) != null; });
            // The implicit bool test skips configuring the effect when none came back.
            if (effect)
            {
                effect.SetScale(scale);
                effect.BlackoutEnabled = blackout;
                effect.onClick = delegate { MetagameLocation.EmulateClick(); };
            }
            // Success is reported even without an effect, because the widget has already been
            // shown.
            return true;
        }
    }
}
