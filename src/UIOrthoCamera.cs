using UnityEngine;

/// <summary>
/// Ensure that the camera's orthographic size is affected by its parent's scale.
/// </summary>

[AddComponentMenu("NGUI/UI/Orthographic Camera")]
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class UIOrthoCamera : MonoBehaviour
{
	Camera mCam;
	Transform mTrans;

	void Start()
	{
		mCam = camera;
		mTrans = transform;
		mCam.orthographic = true;
	}

	void Update()
	{
		float lowerBound = mCam.rect.yMin * Screen.height;
		float upperBound = mCam.rect.yMax * Screen.height;
		// Half the viewport's pixel height times the world scale. A 768-pixel screen with full
		// rect and scale 0.0026 gives about 1.0.
		float totalBound = (upperBound - lowerBound) * 0.5f * mTrans.lossyScale.y;
		// Skips tiny differences so the size isn't rewritten every frame.
		if (!Mathf.Approximately(mCam.orthographicSize, totalBound))
			mCam.orthographicSize = totalBound;
	}
}
