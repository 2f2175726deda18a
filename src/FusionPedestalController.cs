/*
 * Turns a pedestal's listed effect objects on when a unit is added, and off when it is removed or
 * the component is enabled. On fusion a coroutine stops their particle systems, waits five
 * seconds, then hides them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FusionPedestalController : MonoBehaviour
{
	[SerializeField]
	private List<GameObject> _effectsOnUnitAdded = new List<GameObject>();
	
	private void OnEnable()
	{
		SetActiveEffectsOnUnitAdded(false);
	}

	public void OnUnitAdded()
	{
		SetActiveEffectsOnUnitAdded(true);
	}

	public void OnUnitRemoved()
	{
		SetActiveEffectsOnUnitAdded(false);
	}

	public void OnFusion()
	{
		StartCoroutine(OnFusion_C());
	}

	private IEnumerator OnFusion_C()
	{
		foreach (GameObject effect in _effectsOnUnitAdded)
		{
			if ((bool)effect && (bool)effect.particleSystem)
				effect.particleSystem.Stop();
		}

		// Stopping only ends emission, so the wait lets live particles fade before the objects are
		// deactivated.
		yield return new WaitForSeconds(5f);

		SetActiveEffectsOnUnitAdded(false);
	}

	private void SetActiveEffectsOnUnitAdded(bool active)
	{
		foreach (GameObject effect in _effectsOnUnitAdded)
		{
			if( effect )
				effect.SetActive(active);
		}
	}
};
