using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Keeps idle copies of prefabs to hand out again instead of making new ones. A prefab gets a
/// pool once instantiate is asked for it; copies of prefabs without a pool are made and
/// destroyed as usual.
/// </summary>
public class GameObjectPooler : MonoBehaviour
{
    private static GameObjectPooler _instance;

    public static GameObjectPooler instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("GameObjectPooler");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<GameObjectPooler>();
            }
            return _instance;
        }
    }

    private class Pool
    {
        public readonly Stack<GameObject> idle = new Stack<GameObject>();
        public int toWarmUp;
    }

    private readonly Dictionary<GameObject, Pool> _pools = new Dictionary<GameObject, Pool>();
    // Each pooled copy, with the prefab it was made from.
    private readonly Dictionary<GameObject, GameObject> _prefabOf = new Dictionary<GameObject, GameObject>();

    public bool hasEntryFor(GameObject prefab)
    {
        return prefab != null && _pools.ContainsKey(prefab);
    }

    /// <summary>
    /// Opens a pool for the prefab that warmupAll fills with count copies.
    /// </summary>
    public void instantiate(GameObject prefab, int count)
    {
        if (prefab == null)
        {
            return;
        }
        Pool pool;
        if (!_pools.TryGetValue(prefab, out pool))
        {
            pool = new Pool();
            _pools.Add(prefab, pool);
        }
        pool.toWarmUp += count;
    }

    /// <summary>
    /// Makes the copies asked for, one prefab a frame.
    /// </summary>
    public IEnumerator warmupAll()
    {
        foreach (var pair in new List<KeyValuePair<GameObject, Pool>>(_pools))
        {
            for (; pair.Value.toWarmUp > 0; pair.Value.toWarmUp--)
            {
                GameObject go = create(pair.Key, transform.position);
                go.SetActive(false);
                go.transform.parent = transform;
                pair.Value.idle.Push(go);
            }
            yield return null;
        }
    }

    public GameObject getInstance(GameObject prefab)
    {
        return prefab == null ? null : getInstance(prefab, prefab.transform.position);
    }

    public GameObject getInstance(GameObject prefab, Vector3 position)
    {
        if (prefab == null)
        {
            return null;
        }
        Pool pool;
        if (!_pools.TryGetValue(prefab, out pool))
        {
            return (GameObject)Instantiate(prefab, position, prefab.transform.rotation);
        }

        GameObject go = null;
        while (go == null && pool.idle.Count > 0)
        {
            go = pool.idle.Pop();
        }
        if (go == null)
        {
            go = create(prefab, position);
        }
        go.transform.parent = null;
        go.transform.position = position;
        go.transform.rotation = prefab.transform.rotation;
        go.transform.localScale = prefab.transform.localScale;
        go.SetActive(true);
        return go;
    }

    public void returnInstanceOrDestroy(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        GameObject prefab;
        if (!_prefabOf.TryGetValue(go, out prefab))
        {
            Destroy(go);
            return;
        }
        go.SetActive(false);
        go.transform.parent = transform;
        _pools[prefab].idle.Push(go);
    }

    public void returnInstanceOrDestroy(GameObject go, float delay)
    {
        if (delay <= 0)
        {
            returnInstanceOrDestroy(go);
            return;
        }
        StartCoroutine(returnLater(go, delay));
    }

    private IEnumerator returnLater(GameObject go, float delay)
    {
        yield return new WaitForSeconds(delay);
        returnInstanceOrDestroy(go);
    }

    private GameObject create(GameObject prefab, Vector3 position)
    {
        var go = (GameObject)Instantiate(prefab, position, prefab.transform.rotation);
        _prefabOf.Add(go, prefab);
        return go;
    }
}
