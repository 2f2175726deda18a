using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The pooler of the game's objects under the name its users call it by: the object pool that
/// EtherWorldCore makes from the metagame data's prefab. Where none has been made yet (a battle
/// before any location, or data without the prefab), a bare one is made on first use.
/// </summary>
public static class GameObjectPooler
{
    public static ObjectPool instance
    {
        get
        {
            if (ObjectPool.instance == null)
            {
                var go = new GameObject("GameObjectPooler");
                Object.DontDestroyOnLoad(go);
                go.AddComponent<ObjectPool>().Initialize();
            }
            return ObjectPool.instance;
        }
    }
}

/// <summary>
/// What the pool's users ask of it: pools filled ahead for the prefabs a location needs, warmed up
/// once before play, instances taken at a place, and given back at once or after a delay.
/// </summary>
public partial class ObjectPool
{
    public bool hasEntryFor(GameObject prefab)
    {
        return nameToIndexDict.ContainsKey(prefab.name);
    }

    /// <summary>
    /// Adds count idle instances of the prefab to its pool, making the pool when there is none.
    /// </summary>
    public void instantiate(GameObject prefab, int count)
    {
        int index;
        if (!nameToIndexDict.TryGetValue(prefab.name, out index))
        {
            index = pooledObjects.Count;
            nameToIndexDict[prefab.name] = index;
            pooledObjects.Add(new LinkedList<GameObject>());
        }

        for (int i = 0; i < count; ++i)
        {
            GameObject newObj = Instantiate(prefab) as GameObject;
            newObj.name = prefab.name;
            objIdPresenceInPools.Add(newObj.GetInstanceID(), index);
            newObj.transform.parent = containerObject.transform;
            DontDestroyOnLoad(newObj);
            PoolObject(newObj);
        }
    }

    /// <summary>
    /// Brings every idle object alive for one frame, a pool at a time, so its scripts and
    /// materials are set up before play rather than on first use.
    /// </summary>
    public IEnumerator warmupAll()
    {
        foreach (LinkedList<GameObject> pool in pooledObjects)
        {
            if (pool.Count == 0)
                continue;
            foreach (GameObject go in pool)
                go.SetActiveRecursively(true);
            yield return null;
            foreach (GameObject go in pool)
                go.SetActiveRecursively(false);
        }
    }

    public GameObject getInstance(GameObject prefab)
    {
        return GetObjectForType(prefab);
    }

    public GameObject getInstance(GameObject prefab, Vector3 position)
    {
        GameObject obj = GetObjectForType(prefab);
        obj.transform.position = position;
        return obj;
    }

    /// <summary>
    /// An instance of the pool goes back to it; any other object is destroyed.
    /// </summary>
    public void returnInstanceOrDestroy(GameObject go)
    {
        PoolObject(go);
    }

    public void returnInstanceOrDestroy(GameObject go, float delay)
    {
        StartCoroutine(_returnAfter(go, delay));
    }

    private IEnumerator _returnAfter(GameObject go, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (go != null)
            PoolObject(go);
    }
}
