/*
 * Keeps serialized references to a window and two widgets, while its enable hook does nothing.
 */
using UnityEngine;
using Common.Logger;

public class UIWindowBackgroundController : UIForm {
	[SerializeField]
	UIWindow _window = null;
	[SerializeField]
	UIWidget _transparent = null;
	[SerializeField]
	UIWidget _nonTransparent = null;

	protected override void onEnable() {
	}

}
