/*
 * Stores named camera presets and applies them to the main camera's EoCamera, either blended or
 * instantly. Setting the serialized nextName makes Update blend to that preset until it becomes
 * current. currName and prevName record the last two names applied.
 */
using System.Collections.Generic;
using UnityEngine;

public class EoCameraParameters : MonoBehaviour
{
	[SerializeField]
	private string nextName = string.Empty;
	[System.NonSerialized]
	public string currName = string.Empty;
	[System.NonSerialized]
	public string prevName = string.Empty;

	public List<Params> paramList = new List<Params>();

	public EoCamera eoCamera
	{
		get
		{
			// Looked up from Camera.main on first access and cached.
			if (_eoCamera == null)
			{
				var cam = Camera.main;
				_eoCamera = cam.GetComponent<EoCamera>();
			}
			return _eoCamera;
		}
	}
	
	public Params GetParams(string name)
	{
		// Returns the first match or null; SetCamera treats null as a no-op, so an unknown name
		// does nothing.
		return paramList.Find(item => item.Name == name);
	}
	
	public void blendCamera(string name)
	{
		SetCamera(GetParams(name));
	}
	
	public void setCamera(string name)
	{
		SetCamera(GetParams(name), false);
	}

	public void SetCamera(Params p, bool blend = true)
	{
		if (p == null || eoCamera == null)
		{
			return;
		}

		if (blend)
		{
			eoCamera.BlendParameters(p);
		}
		else
		{
			eoCamera.SetParameters(p);
		}
		
		// Recorded only after a preset is actually applied.
		prevName = currName;
		currName = p.Name;
	}
	
	private void Update()
	{
		if (!string.IsNullOrEmpty(nextName)
			&& nextName != currName)
		{
			blendCamera(nextName);
		}
	}
	
	private EoCamera _eoCamera;

	[System.Serializable]
	public class Params
	{
		public string Name;
		public float dofApature;
		public float dofDelta;
		public Vector3 center = new Vector3(14, 20, 0);
		public float horzAngle = 90;
		public float vertAngle = 45;
		public float localZAngle = -1.31f;
		public float zoom = 25;
		public float fov = 65;
		public bool locked = true;

		/// <summary>
		/// Snapshots the camera's current state; the depth-of-field fields keep their defaults.
		/// </summary>
		public Params(EoCamera camera, string name)
		{
			Name = name;
			center = camera.CenterStartPos;
			horzAngle = camera.CurrHorzAngle;
			vertAngle = camera.CurrVertAngle;
			localZAngle = camera.LocalRotateZ;
			fov = camera.CurrFov;
			zoom = camera.CurrZoom;
			locked = camera.isLocked;
		}
	}
}
