/*
 * Waits for the mission briefing window to be active with a mission set. It then copies the
 * mission's one-based main index, whether the mission is completed, and the user's tutorial stage
 * into FSM variables, and finishes.
 */
using HutongGames.PlayMaker;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords UI")]
    [Tooltip("")]
    public class WaitMissionBriefingWindow : FsmStateAction
    {
        private MissionBriefingWindow m_missionBriefingWindow;

        public override void OnEnter()
        {
            m_missionBriefingWindow = EoUIRoot.get<MissionBriefingWindow>();
        }

        public override void OnUpdate()
        {
            if (m_missionBriefingWindow == null)
            {
                // The window may not exist yet at OnEnter, so it is looked up again on each update
                // until found.
                m_missionBriefingWindow = EoUIRoot.get<MissionBriefingWindow>();
                if (m_missionBriefingWindow == null)
                {
                    return;
                }
            }
            if (m_missionBriefingWindow.isActive() && m_missionBriefingWindow.mission != null)
            {
                // Main index 0 is stored as 1.
                base.Fsm.Variables.GetFsmInt("missionIndex").Value = m_missionBriefingWindow.mission.mainMissionIndex + 1;
                base.Fsm.Variables.GetFsmBool("missionCompleted").Value = UserData.Stats.CompletedMissions.Contains(m_missionBriefingWindow.mission.Id);
                base.Fsm.Variables.GetFsmInt("tutorialStage").Value = UserData.Stats.TutorialStage;
                Finish();
            }
        }
    }
}
