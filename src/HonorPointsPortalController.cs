/*
 * Moves an object in local space with iTween from the first to the last point of a path. While it
 * moves, the object sits on LootManager.SECOND_LAYER, and its earlier layer comes back after
 * changeLayerBackDelay seconds.
 */
using System.Collections;
using System.Collections.Generic;
using Common;
using UnityEngine;

public class HonorPointsPortalController : MonoBehaviour 
{
	[SerializeField]
	private float _duration = 1f;
	[SerializeField]
	private float changeLayerBackDelay = .5f;
	public void play(List<Vector3> path)
	{
		int oldLayer = gameObject.layer;
		gameObject.setLayerRecursively(LootManager.SECOND_LAYER);
		StartCoroutine(_changeLayerBackCT(oldLayer));

		// The path needs at least one point, and only its first and last entries are read.
		transform.localPosition = path[0];
		iTween.MoveTo(gameObject, iTween.Hash("position",path[path.Count-1], "time", _duration, "easetype", iTween.EaseType.easeOutSine, "islocal", true));
	}
	
	private IEnumerator _changeLayerBackCT(int layer)
	{
		yield return new WaitForSeconds(changeLayerBackDelay);
		gameObject.setLayerRecursively(layer);
	}
}
