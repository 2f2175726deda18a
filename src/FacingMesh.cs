/*
 * Each LateUpdate, copies one Euler component of the camera's rotation onto the object and zeroes
 * the others, replacing its world rotation. The component is chosen by _facingAxis, and Y is the
 * default. The camera is cached on first sight of Camera.main, and nothing happens until one
 * exists. Running in LateUpdate applies the rotation after the camera has moved in Update.
 */
using UnityEngine;

public class FacingMesh : MonoBehaviour
{
	public enum FACIAL_AXIS
	{
		FA_X,
		FA_Y,
		FA_Z,
	}

	public FACIAL_AXIS _facingAxis = FACIAL_AXIS.FA_Y;
	private Quaternion _lastRot = new Quaternion();
	private Camera _curCamera;

	void LateUpdate()
	{
        if (_curCamera == null && Camera.main != null)
            _curCamera = Camera.main;

        if (_curCamera == null)
            return;

        Vector3 camPos = _curCamera.transform.position;
		Vector3 meshPos = transform.position;
		camPos.y = meshPos.y;

		switch (_facingAxis)
		{
			case FACIAL_AXIS.FA_X:
				// For the X axis, the pitch sign depends on which side of the world x = 0 plane
				// the camera is on: positive x negates the camera's x angle.
				if (_curCamera.transform.position.x > 0)
				{
					_lastRot = Quaternion.Euler(_curCamera.transform.rotation.eulerAngles.x * -1, 0, 0);
				}
				else
				{
					_lastRot = Quaternion.Euler(_curCamera.transform.rotation.eulerAngles.x, 0, 0);
				}
				break;
			case FACIAL_AXIS.FA_Y:
				_lastRot = Quaternion.Euler(0, _curCamera.transform.rotation.eulerAngles.y, 0);
				break;
			case FACIAL_AXIS.FA_Z:
				_lastRot = Quaternion.Euler(0, 0, _curCamera.transform.rotation.eulerAngles.z);
				break;
		}

		transform.rotation = _lastRot;
	}
}
