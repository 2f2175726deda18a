/*
 * Holds a time scale and field of view; Update does nothing.
 */
using UnityEngine;

public class EoCameraAnimatedParams : MonoBehaviour
{
	public float TimeScale = 1f;
	public float Fov = 65f;

	private void Update()
	{
	}
}
