/*
 * Defers playing an animation event on a UI form until the world is in building or boss state and,
 * unless another such task is already registered, until the window queue is unlocked, the user is
 * in a location and the metagame GUI is initialised. Once allowed, one handleTask call starts the
 * animation.
 */
using UnityEngine;

namespace Logic
{
	public class PlayUIEventTask : AdventureTask 
	{
        private UIForm _form;
        private UIForm.Event _evt;

        public PlayUIEventTask(UIForm form, UIForm.Event evt) 
        {
            _form = form;
            _evt = evt;
        }

        //===========================================================================================
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ShowWindowTask));

        //===========================================================================================
        protected static bool _executing { get; set; }
        /// <summary>
        /// Backed by a static property, so the executing flag is shared by every PlayUIEventTask
        /// instance, not kept per task.
        /// </summary>
        public override bool isExecuting {
            get { return _executing; } 
            set { _executing = value; }
        }

        public override bool canHandle() 
        {
            if(!base.canHandle()) 
            {
                return false;
            }

            if(EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.Building &&
               EtherWorldCore.worldState != EtherWorldCore.EtherWorldState.Boss) 
            {
                return false;
            }

            // Any queued ShowWindowTask blocks this task, and this check runs before the shortcut
            // below.
            if(GameCore.Session.TaskManager.hasTaskOfType<ShowWindowTask>()) 
            {
                return false;
            }

            // When any PlayUIEventTask is registered, the lock, location and GUI-init checks below
            // are skipped.
            if(GameCore.Session.TaskManager.hasTaskOfType<PlayUIEventTask>())
            {
                return true;
            }

            if(EoUIRoot.windowQueueLocked)
            {
                return false;
            }

            if(!UserData.IsInLocation) 
            {
                return false;
            }

            if(!MetagameGui.isInit) 
            {
                return false;
            }

            return true;
        }
        
        //===========================================================================================
        public override bool handleTask()
        {
            if (base.handleTask()) 
            {
                return true;
            }
            // Starts the animation and always reports completion.
            _form.playAnimation(_evt, true, true);
            return true;
        }
    }
}
