/*
 * Every frame, resets the world rotation to the Euler angles (0, 1, 0), one degree of yaw,
 * regardless of the camera.
 */
using UnityEngine;

class FacingMetaEffect : MonoBehaviour
{
	void Update()
	{
        transform.eulerAngles = Vector3.up;
	}
}
