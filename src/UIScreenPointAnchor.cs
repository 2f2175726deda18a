/*
 * Places the object at a fraction (screenPosition01, from 0 to 1) of the UI camera's pixel
 * rectangle on the X and/or Y axis. It keeps its own world coordinate on any axis that is switched
 * off, and it always keeps its Z. The placement runs once: Update disables the component after
 * applying it, and Start calls Update directly so the position is set at start.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIScreenPointAnchor : MonoBehaviour
{
	public bool X = false; /// Move object by realtime X axis
	public bool Y = false; /// Move object by realtime Y axis

	public Camera uiCamera; /// Camera to use for world-to-screen point conversion.

	private Transform mTrans;
	public Vector3 screenPosition01 = Vector3.zero; /// [0..1] screen position
	private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UIScreenPointAnchor));

	void Awake()
	{
		mTrans = transform;
	}

	void Start()
	{
		Update();
	}

	void OnEnable ()
	{
		if (uiCamera == null)
		{
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		}
	}

	void Update()
	{
		// While no camera is found, nothing is applied and the component stays enabled, so it
		// tries again every frame.
		if (uiCamera != null)
		{
			var cameraSize = uiCamera.pixelRect;

			float width = cameraSize.width;
			float height = cameraSize.height;

			Vector3 p = default(Vector3);
			// Example: with X on, screenPosition01.x 0.25 and a camera 1280 pixels wide, the
			// screen x is 320 before conversion to world space.
			p.x = X ? (screenPosition01.x * width) : 0f;
			p.y = Y ? (screenPosition01.y * height) : 0f;
			p = uiCamera.ScreenToWorldPoint(p);
			if (!X) { p.x = mTrans.position.x; }
			if (!Y) { p.y = mTrans.position.y; }
			p.z = mTrans.position.z;
			
			// Update on if different
			if (!Mathf.Approximately(mTrans.position.x, p.x) || !Mathf.Approximately(mTrans.position.y, p.y) || !Mathf.Approximately(mTrans.position.z, p.z))
			{
				mTrans.position = p;
			}
			
			// Once the object is positioned the component turns itself off. A later change to
			// screenPosition01 or to the screen size needs the component re-enabled before it is
			// applied.
			enabled = false;
		}
	}

	/// <summary>
	/// Updates screenPosition01 value
	/// </summary>
	private void _setRelativePosition()
	{
		if(uiCamera == null)
		{
			_log.Error("uiCamera is null!");
			return;
		}
		var cameraSize = uiCamera.pixelRect;
		float width = cameraSize.width;
		float height = cameraSize.height;
		Vector3 p = mTrans.position;
		p = uiCamera.WorldToScreenPoint(p);
		// This is the inverse of Update: the world position is converted to screen pixels and
		// divided by the camera size. For example, x 640 on a camera 1280 pixels wide stores 0.5.
		screenPosition01.x = p.x / width;
		screenPosition01.y = p.y / height;
	}
}
