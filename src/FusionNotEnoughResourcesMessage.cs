/*
 * Simple popup with two buttons that share one click handler. The OK button hides the window, and
 * the bank button's branch has no code.
 */
using UnityEngine;

public class FusionNotEnoughResourcesMessage : UIWindow {
	[SerializeField]
	private GameObject _okButton;

	[SerializeField]
	private GameObject _toTheBankButton;

	private void _onButtonClick(GameObject go){
		if(go == _okButton){
			hide();
		} else if (go == _toTheBankButton){
		
		}
	}

	protected override void onAwake(){
		getEventListener(_okButton).onClick += _onButtonClick;
		getEventListener(_toTheBankButton).onClick += _onButtonClick;
	}
}	
