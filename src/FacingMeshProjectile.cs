/*
 * Each frame, pitches the object about its local x axis to face the main camera in the y-z plane:
 * a camera 1 unit above and 1 unit ahead in z gives atan2 of 45 degrees, applied as -45.
 */
using UnityEngine;

class FacingMeshProjectile : MonoBehaviour
{	
   void Update()
   {
	float y;
	float z;
	float theta;	
	
	y = Camera.main.transform.position.y - transform.position.y;
	z = Camera.main.transform.position.z - transform.position.z;
	theta = Mathf.Atan2(y, z);
	
	Debug.Log((180 / Mathf.PI * theta));
	
	transform.localRotation = Quaternion.Euler((180 / Mathf.PI * theta * -1), 0, 0);
   }
}
