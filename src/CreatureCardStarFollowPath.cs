/*
 * Moves this object along path in local space with iTween, starting from its current local
 * position. At the start of the move it spawns a star child at depth starPosZ, and at the end it
 * destroys itself. The path list must be filled before Go is called.
 */
using UnityEngine;
using System.Collections.Generic;

public class CreatureCardStarFollowPath : MonoBehaviour {

	public Transform star;
	public float starPosZ = -100.0f;
	public float delay = 0.0f;
	public iTween.EaseType easeType = iTween.EaseType.linear;
	public float delayNext = 0.5f;
	public float time = 1.0f;
	public bool drawGizmo = false;
	
	[HideInInspector] public List<Vector3> path = new List<Vector3>();
	
	public void Go () {
		
		// Index 0 holds the current local position and the path points follow, so a two-point path
		// gives a three-point array.
		Vector3[] ipath = new Vector3[path.Count + 1];
		ipath [0] = gameObject.transform.localPosition;
		path.CopyTo(ipath,1);
		
		iTween.MoveTo(gameObject,iTween.Hash("path",ipath,"time",time,"delay",delay,"easetype",easeType,
			"islocal",true, "onstart","OnStart","oncomplete","OnComplete"));
	}
	
	
	
	void OnStart()
	{
		Transform starInstance = (Transform)GameObject.Instantiate(star);
		starInstance.parent = transform;
		starInstance.position = Vector3.zero;
		starInstance.localPosition = new Vector3(0.0f, 0.0f, starPosZ );
		starInstance.localScale = Vector3.one;
	}
	
	
	void OnComplete()
	{
		GameObject.DestroyImmediate(gameObject);
	}
	
	
	void OnDrawGizmos() 
	{
		if(!drawGizmo)
			return;
		
	}
}
