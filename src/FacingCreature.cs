/*
 * Each frame, takes pitch and roll from a look rotation toward the main camera, but sets yaw to
 * the camera's yaw plus 180 modulo 360, so a camera yaw of 270 gives 90.
 */
using UnityEngine;

class FacingCreature : MonoBehaviour 
{

    void Update()
    {
        if (Camera.main != null)
        {
			Quaternion q = Quaternion.LookRotation(Camera.main.transform.position - transform.position);
			Vector3 vect = q.eulerAngles;
			vect.y = (Camera.main.transform.rotation.eulerAngles.y + 180) % 360;
			transform.rotation = Quaternion.Euler(vect);
        }
    }
}
