/*
 * A window that, when shown, hides the Android progress bar and shows the next hint; hideDelayed
 * hides it with animation a few frames later.
 */
using UnityEngine;
using System.Collections;

public class TransitionEffectWindow : UIWindow
{
	[SerializeField] private UILabelSymbolDrawer _hintLabel; 


	protected override void onWindowShow()
	{
		AndroidUtils.AndroidProgressBar.setVisibility(false);

		_hintLabel.label.text = HintManager.getNextHint();
		_hintLabel.calculateNow = true;
	}

	protected override void onWindowHide()
	{
	}

	IEnumerator _hideDelayedCT()
	{
		// Waits three frames before the animated hide.
		yield return 0;
		yield return 0;
		yield return 0;
		hide(UIWindow.WindowMode.Animated);
	}

	public void hideDelayed()
	{
		StartCoroutine(_hideDelayedCT());
	}
}
