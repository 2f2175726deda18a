/*
 * Shows an authentication error window through the base window task. It waits on one extra gate
 * for the restore error type and logs an analytics event whenever it handles its own step.
 */
using UnityEngine;

namespace Logic
{
	class ShowAuthErrorWindowTask : ShowWindowTask 
	{
        private AuthManager.Type _type;

        public ShowAuthErrorWindowTask(UIWindow window, AuthManager.Type type) : base(window) 
        {
            _type = type;
        }

        public override bool canHandle()
        {
            if(!base.canHandle())
            {
                return false;
            }

            // Only AUTH_RESTORE errors wait until the world is initialised and no transition
            // effect window is active. Other types use just the base checks.
            if(_type==AuthManager.Type.AUTH_RESTORE) 
            {
                if(EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.NotInit ||
                   EoUIRoot.get<TransitionEffectWindow>().isActive())
                {
                    return false;
                }
            }
            return true;
        }

        public override bool handleTask() 
        {
            if (base.handleTask()) 
            {
                return true;
            }
            // Records the error window in analytics, then returns false so the task is not
            // reported as finished here.
            Kontagent.InterfaceLog.OnAuthErrorWindow();
            return false;
        }
    }
}
