/*
 * Drives the current mission's LogicInstance list in order. OnEvent passes each event to every
 * instance and lets each one check for completion. ActivateNext then starts the first instance
 * still in None, but only if no earlier instance is Active.
 */
using Logic;
using UnityEngine;

namespace Ether
{
    public static class LogicManager
    {
        static public void ActivateNext()
        {
            // Completed instances are skipped and the walk stops at the first Active one, so
            // instances activate one at a time in list order. Example: states Completed, Active,
            // None stay as they are; states Completed, Completed, None activate the third.
            foreach (var instance in UserData.CurrentMissionData.Logic)
            {
                var state = instance.LState;
                if (state == LogicInstance.State.Active)
                {
                    break;
                }
                else if (state == LogicInstance.State.None)
                {
                    instance.Activate();
                    break;
                }
            }
        }

        static private void OnEvent(EventObjectBase evt)
        {
            foreach (LogicInstance instance in UserData.CurrentMissionData.Logic)
            {
                instance.OnEvent(evt);
                instance.UpdateState();
            }
            // Runs after the updates, so an instance completed by this event lets the next one
            // start; the newly activated instance only sees later events.
            ActivateNext();
        }
        static public void InitEvents()
        {
        }
    }
}
