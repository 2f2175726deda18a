/*
 * Spawns a random prefab every 1/rate seconds between delay and delay plus durationTime, at this
 * object's world position plus a random offset, and parents it under putThere.
 */
using UnityEngine;

public class fx_continuousPrefabGenerator : MonoBehaviour
{
	public			float	delay;
	public			float	durationTime;
	private			float	currentTime;
	private			float	emitTime;	
	private			int		random;
	public	GameObject[]	prefabArr;
	public			float	rate;
	private			float	trigger;
	public			float	randomPositionX;
	public			float	randomPositionY;
	public			float	randomPositionZ;
	public			float	randomRotationX;
	public			float	randomRotationY;
	public			float	randomRotationZ;
	public		 Transform	putThere;

//-------------------------------------------------------------------------
void Awake()
{
	trigger = 1.0f/rate;
}
//-------------------------------------------------------------------------
void Update()
{
	currentTime += Time.deltaTime;
	
	if (currentTime < delay || currentTime > durationTime + delay)
		return;
	
	if (currentTime >= delay || currentTime <= durationTime + delay)
	{
		emitTime += Time.deltaTime;
		
		
		if (emitTime > trigger)
		{
			random = Random.Range(0, prefabArr.Length);
			
			float posX = transform.position.x + Random.Range(-randomPositionX,randomPositionX);
			float posY = transform.position.y + Random.Range(-randomPositionY,randomPositionY);
			float posZ = transform.position.z + Random.Range(-randomPositionZ,randomPositionZ);
			
			float rotX = Random.Range(-randomRotationX,randomRotationX);
			// Only the yaw follows this object's heading, while pitch and roll are pure jitter
			// around zero.
			float rotY = transform.eulerAngles.y + Random.Range(-randomRotationY,randomRotationY);
			float rotZ = Random.Range(-randomRotationZ,randomRotationZ);
			
			Quaternion rotator = Quaternion.Euler(rotX, rotY, rotZ); 
			
			Vector3 position = new Vector3(posX, posY, posZ);
			
			GameObject theClone = Instantiate(prefabArr[random], position, rotator) as GameObject;
			
			// Parenting happens after placement, so the clone keeps its world position. A null
			// putThere leaves it at the scene root.
			theClone.transform.parent = putThere;
			
			// Subtracting the interval keeps the leftover time, so spawns stay evenly spaced
			// across uneven frames, with at most one per frame.
			emitTime -= trigger;
		}
	}
}
//-------------------------------------------------------------------------
}
