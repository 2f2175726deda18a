/*
 * Each frame, turns the object about its vertical axis toward the main camera; the target uses the
 * object's own height, so it never tilts.
 */
using UnityEngine;

class Facing : MonoBehaviour
{

   void Update()
   {
      if(Camera.main)
        transform.LookAt(new Vector3(Camera.main.transform.position.x,transform.position.y,Camera.main.transform.position.z));
   }
}
