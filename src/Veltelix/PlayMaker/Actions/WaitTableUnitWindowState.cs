/*
 * Polls on each update and finishes once the default unit table window's floating flag matches the
 * chosen state. The window is looked up only once, in OnEnter.
 */
using HutongGames.PlayMaker;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("")]
    public class WaitTableUnitWindowState : FsmStateAction
    {
        public enum WindowState
        {
            Floating,
            NotFloating
        }

        /// <summary>
        /// Floating waits for IsFloating to be true, and NotFloating waits for it to be false.
        /// </summary>
        public WaitTableUnitWindowState.WindowState state;

        private UnitTableWindowDefault m_unitTableWindowDefault;

        public override void OnEnter()
        {
            m_unitTableWindowDefault = EoUIRoot.get<UnitTableWindowDefault>();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (state == WindowState.Floating && m_unitTableWindowDefault.IsFloating)
            {
                Finish();
            }
            else if (state == WindowState.NotFloating && !m_unitTableWindowDefault.IsFloating)
            {
                Finish();
            }
        }
    }
}
