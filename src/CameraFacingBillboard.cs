/*
 * Caches the camera of the object tagged MainCamera at start, logging an error when that object
 * has no camera component.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour
{
	private Camera m_camera;

	private void Start()
	{
		m_camera = GameObject.FindWithTag("MainCamera").camera;
		if (m_camera == null)
			Debug.LogError("Assert!");
	}

	private void Update()
	{
	}

	private void OnMouseEnter()
	{
	}

	private void OnMouseExit()
	{
	}

	private void OnMouseUpAsButton()
	{
	}

	private void OnMouseDown()
	{
	}
}
