/*
 * Starts a mission either directly, when it skips its briefing, or by showing the mission briefing
 * window with this task attached.
 */
using Ether;

namespace Logic
{
    public class ShowMissionBriefingWindowTask : ShowWindowTask 
    {
        private GameMission _mission;

        public ShowMissionBriefingWindowTask(GameMission mission) :
            base (EoUIRoot.get<MissionBriefingWindow>())
        {
            _mission = mission;
        }

        //===========================================================================================
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ShowQuestWindowTask));

        /// <summary>
        /// Base window instance cast to the briefing window type. It is null if missing or of
        /// another type.
        /// </summary>
        private MissionBriefingWindow _window
        {
            get { return _windowInstance as MissionBriefingWindow; }
        }
        
        //===========================================================================================
        public override bool handleTask()
        {
            if(_window == null) 
            {
                _log.Error("_window is null, removing the task...");
                return true;
            }

            // Missions that skip the briefing start at once, and the task finishes without a
            // window.
            if (_mission.skipBriefing)
            {
                UserData.StartNewMission(_mission.Id);
                return true;
            }

            // The window receives this task and the task stays busy. Returning false keeps it
            // until the window is finished with it.
            _window.show(_mission, this);
            isExecuting = true;
            return false;
        }
    }
}
