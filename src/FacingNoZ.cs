/*
 * Each frame, looks toward the main camera's x and y position while using the object's own z as
 * the target's depth.
 */
using UnityEngine;

class FacingNoZ : MonoBehaviour
{

   void Update()
   {
      if(Camera.main)
         transform.LookAt(new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, transform.position.z));
   }
}
