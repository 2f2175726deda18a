using UnityEngine;

/// <summary>
/// The mark of a long tap: shown at the place the finger holds (a point of the battlefield, or the
/// pointer on the screen) while the hold lasts, and hidden when it ends.
/// </summary>
public class LongTapWindow : UIWindow
{
	[SerializeField]
	private Transform _mark;

	/// <summary>
	/// Shows the mark over a point of the 3D world, as the main camera sees it.
	/// </summary>
	public void Show(Vector3 worldPos)
	{
		_place(Camera.main.WorldToScreenPoint(worldPos));
		show(WindowMode.Animated);
	}

	public void ShowUnderMouseCursor()
	{
		_place(Input.mousePosition);
		show(WindowMode.Animated);
	}

	public void Hide()
	{
		hide(WindowMode.Animated);
	}

	/// <summary>
	/// The screen point is taken into the mark's parent space on the UI plane.
	/// </summary>
	private void _place(Vector3 screenPos)
	{
		Vector3 pos = EoUIRoot.uiCamera.ScreenToWorldPoint(screenPos);
		pos = _mark.parent.InverseTransformPoint(pos);
		pos.z = 0f;
		_mark.localPosition = pos;
	}
}
