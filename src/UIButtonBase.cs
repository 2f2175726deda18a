using UnityEngine;

/// <summary>
/// Base of the form buttons: turns the touches NGUI sends to the collider into press, release,
/// move-off and action steps for the derived button. Touches are dropped while the form is locked
/// or inactive, as UIFormEventListener drops them.
/// </summary>
[RequireComponent(typeof(UnityEngine.BoxCollider))]
public abstract class UIButtonBase : UIForm
{
	protected abstract void onPressInternal();
	protected abstract void onReleaseInternal();
	protected abstract void onMoveOffInternal();
	protected abstract void onActionInternal();

	void OnPress(bool isPressed)
	{
		if (isLocked || !ui_isActive(this))
			return;

		if (isPressed)
		{
			onPressInternal();
		}
		// A release over the object that took the press is an action; a release elsewhere only
		// moves off the button.
		else if (UICamera.currentTouch.pressed == UICamera.currentTouch.current)
		{
			onReleaseInternal();
			onActionInternal();
		}
		else
		{
			onMoveOffInternal();
		}
	}
}
