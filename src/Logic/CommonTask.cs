using System;
using Common;
using static GameCore;
using Common.Logger;

namespace Logic
{
    ///<summary>
    ///	Base class for a logic task with access to common state.
    ///</summary>
    internal abstract class CommonTask : LogicTask
    {
        protected CommonTask()
        {
        }
        
        ///<summary>
        ///	Whether the task can be handled.
        ///</summary>
        public override Boolean canHandle()
        {
            if( false == base.canHandle() )
                return false;
            
            SceneState sceneState = Session.sceneState;
            // The task may run only when the scene state is Normal or Locked; the scene mode is
            // not checked.
            if( sceneState != SceneState.Normal && sceneState != SceneState.Locked )
                return false;
            
            return true;
        }
        
    }
    
}
