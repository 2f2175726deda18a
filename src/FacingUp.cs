/*
 * Every frame, resets the world rotation to the Euler angles (1, 0, 0), one degree about x.
 */
using UnityEngine;

class FacingUp : MonoBehaviour
{
	void Update()
	{
		transform.eulerAngles = Vector3.right;
	}
}
