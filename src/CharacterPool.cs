/*
 * Keeps inactive, pre-instantiated creature objects per name so that spawning can reuse them.
 * Initialize fills one pool per name in usedCreatures from prefabs cached in m_prefabsLoaded.
 * InstantiateCreature loads a prefab synchronously on a cache miss, and AsyncPreloadCreature can
 * fill the cache ahead of time. CreateFromPool hands out the front pooled object or, when none is
 * left, a fresh instance. ReturnToPool takes back only objects whose instance IDs Initialize
 * recorded. All pool state is static, so every CharacterPool component shares it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
    Mostly that operations are very heavy and full for little spiked FPS drops ,so the general idea is to use prewarmed objects,or with use more memory
    for greater FPS.

    @data : list of pooled objects with its own item pool
 */
    

public class CharacterPool : MonoBehaviour
{

    /// <summary>
    /// Each name gets this many pooled copies, and DebugCheckPoolConsistency reports any other
    /// count.
    /// </summary>
    private const int MAX_CREATURES = 1;
    public string[] usedCreatures;
    public bool USE_POOL;
    public static bool USE_ASYNC_LOADER = true;

    private class PoolItem
    {
        public Vector3 scaleForInstance = Vector3.one;
        public LinkedList<GameObject> charList = new LinkedList<GameObject>();
    }

    /// <summary>
    /// Keyed by creature name. ReturnToPool finds the pool through GameObject.name, which
    /// Initialize sets to this key.
    /// </summary>
    private static Dictionary<string, PoolItem> m_pooledChars = new Dictionary<string, PoolItem>();
    /// <summary>
    /// Holds the instance IDs of objects created by Initialize. Only the presence of a key is
    /// checked, never its value.
    /// </summary>
    private static Dictionary<int, bool> m_pooledIdsChecked = new Dictionary<int, bool>();

    private static Dictionary<string, GameObject> m_prefabsLoaded = new Dictionary<string, GameObject>();
    /// <summary>
    /// Does nothing unless USE_POOL is set. A new PoolItem replaces any earlier pool for the same
    /// name. A failed instantiation stops filling that name and leaves its pool empty, so
    /// CreateFromPool then instantiates instead.
    /// </summary>
    public void Initialize()
    {
        if (USE_POOL == false)
            return;

        float startTime = Time.realtimeSinceStartup;

        foreach (string creatureName in usedCreatures)
        {
            m_pooledChars[creatureName] = new PoolItem();
            for (int i = 0; i < MAX_CREATURES; ++i)
            {
                GameObject creature = InstantiateCreature(creatureName);
                if (creature == null)
                    break;

                Animation anim = creature.GetComponentInChildren<Animation>();
                if (i == 0 && anim != null)
                {
                    float animLength = 0;
                    foreach (AnimationState state in anim)
                    {
                        animLength += state.length;
                    }
                }

                creature.name = creatureName;
                creature.SetActiveRecursively(false);
                creature.transform.parent = gameObject.transform;

                m_pooledChars[creatureName].charList.AddFirst(creature);
                // The scale is recorded so that ReturnToPool can restore it if a caller rescales
                // the object.
                m_pooledChars[creatureName].scaleForInstance = creature.transform.localScale;
                m_pooledIdsChecked[creature.GetInstanceID()] = true;
            }
        }

        Debug.LogWarning("Trying unload character assets, memory before: " + Profiler.usedHeapSize);
        Debug.LogWarning("memory after: " + Profiler.usedHeapSize);

        Debug.LogWarning("Char pooling takes " + (Time.realtimeSinceStartup - startTime) + " seconds");
    }

    /// <summary>
    /// Runs as a Unity coroutine: yield return null resumes on the next frame, so the request is
    /// polled once per frame. A cached name ends at once, and a result that is not a GameObject is
    /// cached as null.
    /// </summary>
    public IEnumerator AsyncPreloadCreature(string creatureName)
    {
        if (m_prefabsLoaded.ContainsKey(creatureName))
            yield break;

        
        var res = GameCore.BundleLoader._assetsLoader.GetCreaturesResource(creatureName);
        var asyncRequest = res.GetAsyncResourceObjectByName(creatureName, Common.RemoteResource.ResourcesMode.Creatures);
        while (!asyncRequest.IsLoaded())
        {
            yield return null;
        }
        m_prefabsLoaded[creatureName] = asyncRequest.GetLoadedObject() as GameObject;
    }

    public void TouchAnimations(string creatureName)
    {
        // Throws KeyNotFoundException unless the name is already cached. It reads the Animation on
        // the prefab's first child, so the prefab needs at least one child.
        GameObject prefab = m_prefabsLoaded[creatureName];
        
        Animation anim = prefab.transform.GetChild(0).animation;
        float animLength = 0;
        foreach (AnimationState state in anim)
        {
            animLength += state.length;
        }
    }

    public void ClearLoadedPrefabsReferences()
    {
        m_prefabsLoaded.Clear();
        // After this, InstantiateCreature loads each prefab again synchronously.
        System.GC.Collect();
    }

    private GameObject InstantiateCreature(string creatureName)
    {
        GameObject original = null;
        if (!m_prefabsLoaded.TryGetValue(creatureName, out original))
        {
            original = GameCore.BundleLoader._assetsLoader.GetCreaturesResource(creatureName).GetResourceObjectByName(creatureName) as GameObject;
            if (original == null)
            {
                Debug.LogError("Couldn't load the prefab '" + creatureName + "'");
            }
            // Null is cached too, so a failed load is logged once and later calls return null
            // without retrying.
            m_prefabsLoaded[creatureName] = original;
        }
        if (original == null)
            return null;

        GameObject creature = GameObject.Instantiate(original) as GameObject;

        return creature;
    }
    public void DebugCheckPoolConsistency()
    {
        foreach (KeyValuePair<string, PoolItem> item in m_pooledChars)
        {
            // Counts differ while creatures are checked out; for example, after one CreateFromPool
            // a pool holds 0 of 1 and this logs an error.
            if (item.Value.charList.Count != MAX_CREATURES)
            {
                Debug.LogError("ALARM! Pooler not consistent for : " + item.Key + ", size " + item.Value.charList.Count);
            }
        }

    }

    public GameObject CreateFromPool(string name, Vector3 position, Quaternion rotation)
    {
        PoolItem pi = null;
        m_pooledChars.TryGetValue(name, out pi);

        // Unknown or exhausted names get an unregistered instance, so ReturnToPool later destroys
        // it instead of pooling it.
        if (pi == null || pi.charList.Count == 0)
        {
            GameObject instance = InstantiateCreature(name);
            if (instance == null)
                return null;

            instance.transform.rotation = rotation;
            instance.transform.position = position;
            return instance;
        }

        GameObject creature = pi.charList.First.Value;
        creature.SetActiveRecursively(true);
        creature.transform.rotation = rotation;
        creature.transform.position = position;
        // Taking from the front matches ReturnToPool's AddFirst, so the most recently returned
        // object is reused first.
        pi.charList.RemoveFirst();

        //this should be somewhere, maybe acmbiguos that here
        SkinnedMeshRenderer[] renders = creature.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer render in renders)
        {
            if (render != null)
            {
                render.enabled = true;
            }
        }

        return creature;
    }

    public void ReturnToPool(GameObject creature)
    {
        bool poolItem = false;
        if (!m_pooledIdsChecked.TryGetValue(creature.GetInstanceID(), out poolItem))
        {
            GameObject.Destroy(creature);
            return;
        }
        creature.transform.parent = gameObject.transform;
        // The object must keep the name Initialize gave it, or this lookup throws
        // KeyNotFoundException.
        PoolItem pi = m_pooledChars[creature.name];
        creature.transform.localScale = pi.scaleForInstance;
        creature.SetActiveRecursively(false);

        pi.charList.AddFirst(creature);
    }

	private void Start()
	{
	}

    void Update()
    {
    }
}
