/*
 * Logic task that requests completed quests from the Google Play social plugin and reports itself
 * handled at once.
 */
using UnityEngine;
using Common.Logger; using Common;
using SharedTypes;

namespace Logic
{
    class GoogleRequestCompletedQuestTask : LogicTask
    {
        public GoogleRequestCompletedQuestTask()
        {
        }

        /// <summary>
        /// Stays unhandled while the task manager reports any daily offer request task.
        /// </summary>
        public override bool canHandle()
        {
            return base.canHandle() && !GameCore.Session.TaskManager.hasTaskOfType<DailyOfferRequestLogicTask>(false);
        }

        public override bool handleTask()
        {
            Social.GooglePlaySocialPlugin.RequestCompletedQuest();

            return true;
        }

        public override bool isExecuting
        {
            get;
            set;
        }
    }
}
