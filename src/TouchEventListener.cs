using System;
using UnityEngine;

/// <summary>
/// Reports a click (press and release over the same collider) on its object's collider through
/// onMouseClick. A disabled listener reports nothing.
/// </summary>
public class TouchEventListener : MonoBehaviour
{
	public Action<GameObject> onMouseClick;

	private void OnMouseUpAsButton()
	{
		if (enabled && onMouseClick != null)
			onMouseClick(gameObject);
	}
}
