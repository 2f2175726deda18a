/*
 * Turns this object once at start by random angles within plus or minus each axis maximum, so the
 * Y default allows any heading.
 */
using UnityEngine;

public class fx_random_rotation : MonoBehaviour
{
	public	float	rotationMaxX;

	public	float	rotationMaxY = 180.0f;

	public	float	rotationMaxZ;

	void Start ()
{
	transform.Rotate(Random.Range(-rotationMaxX,rotationMaxX), Random.Range(-rotationMaxY,rotationMaxY), Random.Range(-rotationMaxZ, rotationMaxZ));
}
}
