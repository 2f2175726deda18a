/*
 * Waits until a chosen UI window reaches a target state, then finishes on the following update.
 * Most window types map to a window fetched from the UI root and checked through that window's
 * state. The Booster and UnitBubble types read their controllers' static state instead. A match
 * sets m_finished, and the next OnUpdate calls Finish, so completion lags the condition by one
 * update. OnEnter clears the flag so a rerun waits again.
 */
using HutongGames.PlayMaker;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("")]
    public class WaitUIWindowState : FsmStateAction
    {
        public enum WindowType
        {
            QuestProgress,
            Focus,
            Fusion_CreatureSelection,
            Fusion_Hud,
            CreatureCard,
            DeckBuilding,
            PassiveAbility_UnitSelection,
            PassiveAbility_Apply,
            Location_SuccessDebriefing,
            UnitBubble,
            TransitionEffect,
            MissionBriefing,
            Shop,
            Spinner,
            Booster,
            RateUs,
            ShopOffer,
            Dialog,
            ArenaPvp
        }

        public enum WindowState
        {
            Active,
            Inactive,
            Hidding
        }

        public WaitUIWindowState.WindowType window;

        public WaitUIWindowState.WindowState state;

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
            }
            else
            {
                UIWindow uiWindow = null;
                // Some window types map to windows with different names. For example, Dialog waits
                // on StoryWindow, DeckBuilding on the arena deck-building unit table, and
                // PassiveAbility_UnitSelection on the default unit table.
                switch (window)
                {
                    case WindowType.Booster:
                        // This reads the controller's static flag. With Hidding neither side of
                        // the test matches, so the flag stays false.
                        m_finished = ((state == WindowState.Active && BoosterController.IsActive) || (state == WindowState.Inactive && !BoosterController.IsActive));
                        break;
                    case WindowType.QuestProgress:
                        uiWindow = EoUIRoot.get<QuestProgressWindow>();
                        break;
                    case WindowType.Focus:
                        uiWindow = EoUIRoot.get<FocusWidget>();
                        break;
                    case WindowType.Fusion_CreatureSelection:
                        uiWindow = EoUIRoot.get<FusionRoundBottomPanel>();
                        break;
                    case WindowType.Fusion_Hud:
                        uiWindow = EoUIRoot.get<FusionHUD>();
                        break;
                    case WindowType.CreatureCard:
                        uiWindow = EoUIRoot.get<UnitWindowRoot>();
                        break;
                    case WindowType.DeckBuilding:
                        uiWindow = EoUIRoot.get<UnitTableWindowArenaDeckBuilding>();
                        break;
                    case WindowType.PassiveAbility_UnitSelection:
                        uiWindow = EoUIRoot.get<UnitTableWindowDefault>();
                        break;
                    case WindowType.PassiveAbility_Apply:
                        uiWindow = EoUIRoot.get<PassiveAbilityChangeWindow>();
                        break;
                    case WindowType.Location_SuccessDebriefing:
                        uiWindow = EoUIRoot.get<LocationSuccessDebriefingWindow>();
                        break;
                    case WindowType.UnitBubble:
                        // A non-null last bubble counts as active and a null one as inactive. With
                        // Hidding the flag stays false here too.
                        m_finished = ((state == WindowState.Active && UnitBubbleController.Last != null) || (state == WindowState.Inactive && UnitBubbleController.Last == null));
                        break;
                    case WindowType.TransitionEffect:
                        uiWindow = EoUIRoot.get<TransitionEffectWindow>();
                        break;
                    case WindowType.MissionBriefing:
                        uiWindow = EoUIRoot.get<MissionBriefingWindow>();
                        break;
                    case WindowType.Shop:
                        uiWindow = EoUIRoot.get<ShopWindow>();
                        break;
                    case WindowType.Spinner:
                        uiWindow = EoUIRoot.get<SpinnerWindow>();
                        break;
                    case WindowType.RateUs:
                        uiWindow = EoUIRoot.get<RateUsWindow>();
                        break;
                    case WindowType.ShopOffer:
                        uiWindow = EoUIRoot.get<ShopOfferWindow>();
                        break;
                    case WindowType.Dialog:
                        uiWindow = EoUIRoot.get<StoryWindow>();
                        break;
                    case WindowType.ArenaPvp:
                        uiWindow = EoUIRoot.get<PvPArenaWindow>();
                        break;
                    // Only values outside the enum reach this branch. They log an error and finish
                    // at once, without the one-update delay.
                    default:
                        UnityEngine.Debug.LogError(string.Format("Case for {0} not implemented", window));
                        Finish();
                        return;
                }
                // Booster and UnitBubble leave uiWindow null and return here with m_finished
                // already set. For the other types, a missing window means the action keeps
                // waiting.
                if (uiWindow == null)
                {
                    return;
                }
                if (state == WindowState.Active)
                {
                    // Active requires the window's own state to be Active; being enabled is not
                    // enough.
                    m_finished = (uiWindow.windowState == UIWindow.WindowState.Active);
                }
                else if (state == WindowState.Inactive)
                {
                    // Inactive is judged by the component's enabled flag, not by windowState. The
                    // window counts as inactive only once its component is disabled, whatever its
                    // windowState is.
                    m_finished = !uiWindow.enabled;
                }
                else if (state == WindowState.Hidding)
                {
                    // Hidding matches either the hide animation or a completed shutdown, so it
                    // still completes if the hide had already ended before this check.
                    m_finished = (uiWindow.windowState == UIWindow.WindowState.HideAnimation || uiWindow.windowState == UIWindow.WindowState.ShutdownComplete);
                }
            }
        }
    }
}
