/*
 * Copies a target object's world position and rotation onto this object every frame.
 */
using UnityEngine;

public class SetPosRot : MonoBehaviour
{
	public GameObject target;
	void Update()
	{
		if(target != null)
		{
			transform.position = target.transform.position;
			transform.rotation = target.transform.rotation;
		}
	}
}
