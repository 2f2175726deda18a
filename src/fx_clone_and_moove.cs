/*
 * Spawns random prefabs as children of this object along a path that advances forward in local
 * space. This happens only between delay and delay plus durationTime seconds. Each spawn sits at
 * the path point plus a random offset, and its rotation is the first prefab's local angles plus
 * random jitter.
 */
using UnityEngine;

public class fx_clone_and_moove : MonoBehaviour
{
	public			float	delay;
	public			float	durationTime;
	private			float	currentTime;
	private			float	emitTime;	
	private			int		random;
	public	GameObject[]	prefabArr;
	public			float	rate;
	private			float	trigger;
	public			float	speed;
	public			float	randomPositionX;
	public			float	randomPositionY;
	public			float	randomPositionZ;
	public			float	randomRotationX;
	public			float	randomRotationY;
	public			float	randomRotationZ;
	private			Vector3	currPos;

//-------------------------------------------------------------------------
void Awake()
{
	// The spawn interval is derived from rate once, so rate 10 gives one spawn every 0.1 seconds.
	trigger = 1.0f/rate;
	currPos = Vector3.zero;
}
//-------------------------------------------------------------------------
void Update()
{
	currentTime += Time.deltaTime;
	
	if (currentTime < delay || currentTime > durationTime + delay)
		return;
	
	if (currentTime >= delay || currentTime <= durationTime + delay)
	{
		currPos += Vector3.forward * Time.deltaTime * speed;
		
		emitTime += Time.deltaTime;
		
		if (emitTime > trigger)
		{
			random = Random.Range(0, prefabArr.Length);
			
			Quaternion rotator = Quaternion.Euler(prefabArr[0].transform.localEulerAngles.x + Random.Range(-randomRotationX,randomRotationX),
										prefabArr[0].transform.localEulerAngles.y + Random.Range(-randomRotationY,randomRotationY),
										prefabArr[0].transform.localEulerAngles.z + Random.Range(-randomRotationZ,randomRotationZ)); 
			
			
			Vector3 randomPos = new Vector3(Random.Range(-randomPositionX,randomPositionX), Random.Range(-randomPositionY,randomPositionY), Random.Range(-randomPositionZ,randomPositionZ));
			GameObject theClone = Instantiate(prefabArr[random], transform.position, rotator) as GameObject;
			
			theClone.transform.parent = this.transform;
			theClone.transform.localPosition = currPos + randomPos;
			
			// Keeps the leftover time. With a 0.1 interval, a 0.25 second frame spawns once and
			// leaves 0.15, so the next frame spawns again. At most one spawn happens per frame.
			emitTime -= trigger;
		}
	}
}
//-------------------------------------------------------------------------
}
