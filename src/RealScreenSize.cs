/*
 * Reports the screen size in UIRoot virtual units by scaling the UI camera's pixel rectangle until
 * its height equals root.manualHeight. One instance is exposed through singleton, set on Awake or
 * found in the scene on first use. On enable, the camera and root are filled from the object's
 * layer and parent chain when they are not assigned.
 */
using UnityEngine;

public class RealScreenSize : MonoBehaviour
{
	public Camera uiCamera; /// Camera to use for world-to-screen point conversion.
	public UIRoot root; /// UIRoot to take scale factor from

	private static RealScreenSize _singleton = null;
	public static RealScreenSize singleton
	{
		get
		{
			if(_singleton == null)
			{
				_singleton = (RealScreenSize) GameObject.FindObjectOfType(typeof(RealScreenSize));
			}
			return _singleton;
		}
	}

	void Awake()
	{
		_singleton = this;
	}


	void OnEnable ()
	{
		if (uiCamera == null)
		{
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		}

		if (root == null)
		{
			root = NGUITools.FindInParents<UIRoot>(gameObject);
		}
	}

	public static Vector2 realSize
	{
		get
		{
			var cameraSize = singleton.uiCamera.pixelRect;

			float width = cameraSize.width;
			float height = cameraSize.height;

			// Example: a 2048x1536 camera with manualHeight 768 scales by 0.5 to 1024x768. With no
			// root, or a height of 1 or less, raw pixels are returned. Results are truncated to
			// whole numbers.
			if (singleton.root != null && height > 1f)
			{
				float scaleFactor = singleton.root.manualHeight / height;
				width *= scaleFactor;
				height *= scaleFactor;
			}

			return new Vector2((int)width, (int)height);
		}
	}

	/// <summary>
	/// realWidth and realHeight each recompute the whole realSize.
	/// </summary>
	public static int realWidth
	{
		get
		{
			return (int)(realSize.x);
		}
	}

	public static int realHeight
	{
		get
		{
			return (int)(realSize.y);
		}
	}
}
