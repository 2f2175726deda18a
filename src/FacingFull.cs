/*
 * Each frame, aims the object's forward axis straight at the main camera's position, tilting as
 * well as turning, whenever a main camera exists.
 */
using UnityEngine;

class FacingFull : MonoBehaviour
{

    void Update()
    {
		if(Camera.main)
        	transform.LookAt(new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, Camera.main.transform.position.z));
    }
}
