/*
 * Hides itself and restores the fusion scene on a tap anywhere on the panel. The Back input
 * simulates that same click through the UI camera for that layer.
 */
using UnityEngine;

public class FusionBottomPanel : UIWindow 
{
	void mf_onClickScreen ( GameObject go )
	{
		hide(WindowMode.Animated);
		FusionSceneController.instance.onRestore();
	}

	protected override void onAwake ()
	{
		getEventListener ( this ).onClick += mf_onClickScreen;
		bindInputEvent(InputEvent.ButtonBack, () => { 
			UICamera _ctrl = UICamera.FindCameraForLayer(17);
			if (_ctrl)
			{
				_ctrl.SimulateOnClickEvent(base.gameObject);
			}
		} );
	}
	

}
