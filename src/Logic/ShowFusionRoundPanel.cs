/*
 * Shows the fusion round bottom panel with a given state and selection once the panel is idle. The
 * task's executing status is derived from the panel's own window state.
 */
using UnityEngine;

namespace Logic
{
	public class ShowFusionRoundPanel : AdventureTask 
	{
		private UnitProcessor.FusionSelection selection;
		private FusionRoundBottomPanel.RoundPanelState state;

		public ShowFusionRoundPanel (FusionRoundBottomPanel.RoundPanelState _state,UnitProcessor.FusionSelection _selection) 
		{
			selection = _selection;
			state = _state;
		}

		//===========================================================================================
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ShowUnitWindowTask));
		
		//===========================================================================================
		public override bool canHandle() 
		{
			// The panel must be idle, so a panel that is still animating or showing delays the
			// task.
			if(EoUIRoot.get<FusionRoundBottomPanel>().windowState != UIWindow.WindowState.Idle) 
			{
				return false;
			}
			
			return true;
		}
		
		//===========================================================================================
		public override bool handleTask()
		{
			// Shows the panel and finishes in a single call.
			EoUIRoot.get<FusionRoundBottomPanel>().show(state,selection);
			return true;
		}

		//===========================================================================================
		public override bool isExecuting {
			get {
				// Reports executing whenever the panel is not Active. Assignments are ignored
				// because the value is always derived from the panel.
				return !(EoUIRoot.get<FusionRoundBottomPanel>().windowState == UIWindow.WindowState.Active);
			}
			set { }
		}
	}
}
