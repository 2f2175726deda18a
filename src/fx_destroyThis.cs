/*
 * Destroys its own GameObject once delay seconds have passed.
 */
using UnityEngine;

public class fx_destroyThis : MonoBehaviour
{
	public	float	delay;

	private	float	currentTime;

	void Update ()
{
	currentTime+= Time.deltaTime;
	
	if (currentTime >= delay)
	{
		Destroy(gameObject);
	}
}
}
