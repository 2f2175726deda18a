/*
 * Creates one unparented copy of prefab after delay seconds, at this object's position jittered
 * per axis and with this object's rotation.
 */
using UnityEngine;

public class fx_prefabCloner : MonoBehaviour
{
	public	float		delay;
	private	float		currentTime;
	private	int			i;
	public	float		randomPositionX;
	public	float		randomPositionY;
	public	float		randomPositionZ;
	public	GameObject	prefab;

//-------------------------------------------------------------------------
void Update()
{
	currentTime += Time.deltaTime;
	// i counts spawns, so once it is 1, Update only keeps the clock running and creates nothing
	// more.
	if (i > 0)
		return;
	
	if (currentTime >= delay)
	{
		float posX = transform.position.x + Random.Range(-randomPositionX,randomPositionX);
		float posY = transform.position.y + Random.Range(-randomPositionY,randomPositionY);
		float posZ = transform.position.z + Random.Range(-randomPositionZ,randomPositionZ);
		
		Vector3 thisPosition = new Vector3(posX, posY, posZ);
		
		GameObject theClone = Instantiate(prefab, thisPosition, transform.rotation) as GameObject;
		
		i++;
	}
}
//-------------------------------------------------------------------------
}
