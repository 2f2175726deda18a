/*
 * Shows the quest progress window for a quest briefing, debriefing or progress update, or for a
 * boss quest. Each use has its own constructor, and a constructor given the wrong information type
 * logs an error and removes the task. canHandle waits for the building world state and an optional
 * delay. handleTask first marks the quest or boss quest as viewed, then shows the window with this
 * task attached.
 */
using Ether;
using UnityEngine;

namespace Logic
{
    public class ShowQuestWindowTask : ShowWindowTask 
    {
        public enum InformationType
        {
            QuestBriefing,
            QuestDebriefing,
            QuestProgress,
            BossQuest,
            HintOnly
        }

        private QuestInstance _questInstance;
        /// <summary>
        /// Stays -1 unless the boss constructor sets it.
        /// </summary>
        private int _bossId = -1;
        private InformationType _infoType;
        /// <summary>
        /// Delay in seconds before the window may show. canHandle counts it down.
        /// </summary>
        private float _showIn = 0;
        /// <summary>
        /// Null until the countdown first runs, and from then on the Time.time of the previous
        /// countdown step.
        /// </summary>
        private float? _lastTime;

        public ShowQuestWindowTask(QuestInstance questInstance, InformationType infoType, float delay = 0) :
        base (EoUIRoot.get<QuestProgressWindow>())
        {
            _questInstance = questInstance;
            _infoType = infoType;
            _showIn = delay;
            // This constructor accepts only the three quest types. BossQuest and HintOnly are
            // logged and the task is removed.
            switch(infoType)
            {
                case InformationType.QuestBriefing:
                case InformationType.QuestDebriefing:
                case InformationType.QuestProgress:
                    break;
                default:
                    _log.Error("Wrond information type: {0}", infoType);
                    removeTask();
                    break;
            }
        }

        public ShowQuestWindowTask(int bossId, InformationType infoType, float delay = 0) :
        base (EoUIRoot.get<QuestProgressWindow>())
        {
            _bossId = bossId;
            _infoType = infoType;
            _showIn = delay;
            // This constructor accepts only BossQuest.
            switch(infoType)
            {
                case InformationType.BossQuest:
                    break;
                default:
                    _log.Error("Wrond information type: {0}", infoType);
                    removeTask();
                    break;
            }
        }
        //===========================================================================================
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ShowQuestWindowTask));

        private QuestInformationWindowBase _window
        {
            get { return _windowInstance as QuestInformationWindowBase; }
        }
        
        //===========================================================================================
        public override bool canHandle() 
        {
            if(!base.canHandle()) 
            {
                return false;
            }

            // Quest windows show only in the building world state.
            if(EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.Building) {
                return false;
            }
            
            if(_showIn <= 0) {
                return true;
            }
            // The first countdown call only records the time. Later calls subtract the time
            // elapsed since the previous call, so waits spent blocked by the earlier checks still
            // count. For example, a delay of 2 with calls at 10, 10.5 and 12.1 goes 2, 1.5, -0.1,
            // and the following call returns true.
            _showIn -= !_lastTime.HasValue ? 0 : (Time.time - _lastTime.Value);
            _lastTime = Time.time;

            return false;
        }
        
        //===========================================================================================
        public override bool handleTask()
        {
            if(_window == null) 
            {
                _log.Error("_window is null, removing the task...");
                return true;
            }

            // Viewing is recorded before the window is shown: per quest for quest types, or as a
            // flag on the current mission for the boss quest.
            if(_infoType != InformationType.BossQuest)
            {
                EtherWorldQuestManager.MarkQuestAsViewed(_questInstance.Id);
            }
            else
            {
                UserData.CurrentMissionData.BossQuestViewed = true;
            }

            // The boss quest is shown by boss id, the others by quest instance. HintOnly matches
            // no case and shows nothing.
            switch(_infoType)
            {
                case InformationType.BossQuest:
                    _window.show(_bossId, _infoType, this);
                    break;
                case InformationType.QuestBriefing:
                case InformationType.QuestDebriefing:
                case InformationType.QuestProgress:
                    _window.show(_questInstance, _infoType, this);
                    break;
            }

            // Triggers a UI update after the window is opened, and the task stays busy until the
            // window is done.
            EoUIRoot.fireUpdateEvent();
            isExecuting = true;
            return false;
        }

    }
}
