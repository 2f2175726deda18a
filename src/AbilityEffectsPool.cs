using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of ability effect instances, kept under this object between uses. Effect prefabs are
/// loaded once by name through DataLoader and kept until evicted; instances made here are reused
/// after ReturnToPool, last in first out.
/// </summary>
public class AbilityEffectsPool : MonoBehaviour
{
	private readonly Dictionary<string, GameObject> m_prefabsLoaded = new Dictionary<string, GameObject>();
	private readonly Dictionary<string, LinkedList<GameObject>> m_idle = new Dictionary<string, LinkedList<GameObject>>();
	/// <summary>
	/// Instance id of every effect made here, with the name of its prefab.
	/// </summary>
	private readonly Dictionary<int, string> m_pooledIds = new Dictionary<int, string>();

	/// <summary>
	/// Loads one prefab per frame, so a loading screen can update between effects.
	/// </summary>
	public IEnumerator AsyncPreloadAbility(string effectName)
	{
		if (m_prefabsLoaded.ContainsKey(effectName))
			yield break;

		LoadPrefab(effectName);
		yield return null;
	}

	public void Preload(string[] effectNames)
	{
		foreach (string effectName in effectNames)
		{
			if (!m_prefabsLoaded.ContainsKey(effectName))
				LoadPrefab(effectName);
		}
	}

	/// <summary>
	/// Reuses an idle instance of the effect, or makes one from its prefab; null when the prefab
	/// cannot be loaded.
	/// </summary>
	public GameObject CreateFromPool(string effectName, Vector3 position, Quaternion rotation)
	{
		LinkedList<GameObject> idle;
		if (m_idle.TryGetValue(effectName, out idle) && idle.Count > 0)
		{
			GameObject effect = idle.First.Value;
			idle.RemoveFirst();
			effect.transform.position = position;
			effect.transform.rotation = rotation;
			effect.SetActive(true);
			return effect;
		}

		GameObject prefab;
		if (!m_prefabsLoaded.TryGetValue(effectName, out prefab))
			prefab = LoadPrefab(effectName);
		if (prefab == null)
			return null;

		GameObject instance = Instantiate(prefab, position, rotation) as GameObject;
		m_pooledIds[instance.GetInstanceID()] = effectName;
		return instance;
	}

	public bool IsFromPool(GameObject effect)
	{
		return m_pooledIds.ContainsKey(effect.GetInstanceID());
	}

	/// <summary>
	/// An effect made here waits under the pool for reuse; any other object is destroyed.
	/// </summary>
	public void ReturnToPool(GameObject effect)
	{
		string effectName;
		if (!m_pooledIds.TryGetValue(effect.GetInstanceID(), out effectName))
		{
			Destroy(effect);
			return;
		}

		effect.SetActive(false);
		effect.transform.parent = transform;

		LinkedList<GameObject> idle;
		if (!m_idle.TryGetValue(effectName, out idle))
		{
			idle = new LinkedList<GameObject>();
			m_idle[effectName] = idle;
		}
		idle.AddFirst(effect);
	}

	/// <summary>
	/// Drops the loaded prefabs, so later effects load them again; with destroyIdle the idle
	/// instances are destroyed too. Instances in use still go back to the pool.
	/// </summary>
	public void EvictLoadedObjects(bool destroyIdle)
	{
		m_prefabsLoaded.Clear();
		if (!destroyIdle)
			return;

		foreach (LinkedList<GameObject> idle in m_idle.Values)
		{
			foreach (GameObject effect in idle)
			{
				m_pooledIds.Remove(effect.GetInstanceID());
				Destroy(effect);
			}
		}
		m_idle.Clear();
	}

	/// <summary>
	/// A failed load is kept as null, so it is reported once.
	/// </summary>
	private GameObject LoadPrefab(string effectName)
	{
		GameObject prefab = DataLoader.LoadAbilityEffect(effectName) as GameObject;
		if (prefab == null)
			Debug.LogError("Load ability effect " + effectName + " failed");
		m_prefabsLoaded[effectName] = prefab;
		return prefab;
	}
}
