/*
 * Hides the effect object at start and switches it back on once delay seconds have passed. With no
 * effect assigned it does nothing.
 */
using UnityEngine;

public class fx_receiver_delay : MonoBehaviour
{
	public	float		delay;
	private	float		currentTime;
	public	GameObject	effect;

//-------------------------------------------------------------------------
void Start ()
	{
		if (effect != null)
			effect.SetActive(false);
	}
//-------------------------------------------------------------------------
void Update ()
{
	if (effect == null)
		return;
	
	currentTime += Time.deltaTime;
	
	if(currentTime >= delay)
	{
		effect.SetActive(true);
	}
}
//-------------------------------------------------------------------------
}
