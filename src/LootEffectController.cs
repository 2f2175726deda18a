/*
 * Converts a screen path to world positions and tweens a loot effect to its final point. It then
 * reports the collection once: the callback and a ResourcesPanel unit-added event fire after
 * _UIEventDelay or _destroyIn seconds, whichever comes first. The object can then be destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using Common;
using UnityEngine;

public class LootEffectController : MonoBehaviour 
{
	/// <summary>
	/// Stops the collection from being reported twice, since both coroutines call _sentUISvent.
	/// </summary>
	private bool _uiEventSent = false;
	
	[SerializeField]
	private float _duration = 1f;
	
	[SerializeField]
	private float _UIEventDelay = 1f;

	[SerializeField] 
	private float _destroyIn = 1.01f;

	private System.Action _onEtherCollected;
	
	public void play(System.Action onCollected, List<Vector3> screenPath, Plane plane, bool destroyOnComplete = true)
	{
		// Cleared here so that a replayed effect reports again.
		_uiEventSent = false;
		_onEtherCollected = onCollected;
		LootManager.screenPointsToWorldPos(transform.parent, screenPath);
		
		screenPath.Insert(0, transform.localPosition);
		iTween.MoveTo(gameObject, iTween.Hash("position",screenPath[screenPath.Count-1], "time", _duration, "easetype", iTween.EaseType.easeOutSine, "islocal", true));

		StartCoroutine(_sentEventToResourcesPanel());
		StartCoroutine(_destroy(destroyOnComplete));
		gameObject.setLayerRecursively(LootManager.SECOND_LAYER);		
	}

	private IEnumerator _destroy(bool destroyOnComplete)
	{
		yield return new WaitForSeconds(_destroyIn);
		// Reports here too, in case _destroyIn runs out before _UIEventDelay.
		_sentUISvent();
		if (destroyOnComplete)
		{
			Destroy(gameObject);
		}
	}
	
	private IEnumerator _sentEventToResourcesPanel()
	{
		yield return new WaitForSeconds(_UIEventDelay);
		_sentUISvent();
	}
	
	private void _sentUISvent()
	{
		if (!_uiEventSent)
		{
			if (_onEtherCollected != null)
			{
				_onEtherCollected();
			}
			
			EoUIRoot.get<ResourcesPanel>().fireEvent(ResourcesPanel.EVT_UNIT_ADDED);
			_uiEventSent = true;
		}
	}
}
