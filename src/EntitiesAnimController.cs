/*
 * Starts a looping animation on each listed object at a random point in its clip, so that objects
 * sharing one clip do not move in step.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntitiesAnimController : MonoBehaviour 
{
	public List<GameObject> EntitiesAnimToStart = null;
	public string animToStart = "idle";
	
	// Use this for initialization
	void Start () 
	{	
		foreach(GameObject go in EntitiesAnimToStart)
		{
			// Empty or destroyed entries, and objects without an Animation component, are skipped.
			if(go && go.animation != null)
			{
				AnimationState animState =  go.animation[animToStart];
				animState.wrapMode =  WrapMode.Loop;
				go.animation.Play (animToStart);
				animState.time = Random.Range (0.0f, animState.length);
			}
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
