/*
 * Waits until the lobby is showing with no battle, no current mission and no transition effect
 * running. It then scans the mission map for the next main mission, writes that mission's
 * one-based index and play count into FSM variables, and finishes.
 */
using System.Collections.ObjectModel;
using HutongGames.PlayMaker;
using Logic;
using Veltelix.Battle;

namespace Veltelix.PlayMaker.Actions
{
    [ActionCategory("Etherlords GameLogic")]
    [Tooltip("")]
    public class WaitEpisodeMap : FsmStateAction
    {
        private TransitionEffectWindow m_transitionEffectWindow;

        public override void OnUpdate()
        {
            if (m_transitionEffectWindow == null)
            {
                m_transitionEffectWindow = EoUIRoot.get<TransitionEffectWindow>();
            }
            if (GameCore.Session.sceneMode != SceneMode.Lobby || global::Battle.State != 0 || UserData.CurrentMission != null || m_transitionEffectWindow.isActive())
            {
                return;
            }
            MissionMap missionMap = EoUIRoot.get<MissionMap>();
            int num = -1;
            int num2 = 0;
            ReadOnlyCollection<MissionMapNode> missions = missionMap._missions;
            if (missions.Count == 0)
            {
                // An empty map keeps the action waiting instead of finishing.
                return;
            }
            // Each match overwrites both values, so the last available node with a main mission
            // index wins. For example, if nodes with indexes 0 and 4 are available,
            // nextMissionIndex becomes 5 and the play count is taken from that second node.
            foreach (MissionMapNode item in missions)
            {
                if (item.state != MissionMapNode.State.Available || item.mission.mainMissionIndex == -1)
                {
                    continue;
                }
                num = item.mission.mainMissionIndex + 1;
                UserStats.CompletedMissionInfo completedMissionInfo = UserData.Stats.CompletedMissionsInfo.Find(delegate(UserStats.CompletedMissionInfo item2)
                {
                    return item2.Id == item.missionId;
                });
                // The count is reset for every match so that a count from an earlier node does not
                // carry over.
                num2 = 0;
                if (completedMissionInfo != null)
                {
                    // The play count stays 0 when no completion record exists.
                    num2 = completedMissionInfo.PlayCount;
                }
            }
            // If no node matched, the variables are left unchanged but the action still finishes.
            // Variables missing from the FSM are skipped.
            if (num != -1)
            {
                FsmInt fsmInt = base.Fsm.Variables.GetFsmInt("nextMissionIndex");
                FsmInt fsmInt2 = base.Fsm.Variables.GetFsmInt("nextMissionPlayCount");
                if (fsmInt != null)
                {
                    fsmInt.Value = num;
                }
                if (fsmInt2 != null)
                {
                    fsmInt2.Value = num2;
                }
            }
            Finish();
        }
    }
}
