using System;
using Common.Logger;

namespace Logic
{
	///<summary>
	///	Base class for a logic task with access to arena state and battle result.
	///</summary>
	internal abstract class ArenaTask : LogicTask
	{
		private static readonly Logger _log = Logger.get(typeof(ArenaTask), false);
		private static Logger _logger { get { return _log; } }
		
		protected ArenaTask()
		{
			
		}
		
		public override Boolean canHandle()
		{
			if( false == base.canHandle() )
				return false;
			
			SceneState	sceneState = GameCore.Session.sceneState;
			SceneMode	sceneMode = GameCore.Session.sceneMode;
			
			// The task may run only in a battle scene that is in the Normal or Locked state.
			if( sceneState == SceneState.Locked || sceneState == SceneState.Normal ) {
				if( sceneMode == SceneMode.Battle ) {
					return true;
				}
			}
			
			return false;
		}
	}
	
	
}
