/*
 * Keeps reusable GameObjects in per-type linked lists, so callers can take an instance and hand it
 * back instead of instantiating and destroying one each time. A type is identified by the object's
 * name: nameToIndexDict maps the name to an index into pooledObjects, and objIdPresenceInPools
 * maps the instance ID of each object the pool created to that same index. Initialize must run
 * before the first request, because new objects are parented under the container it creates.
 * Objects taken out come back active at the origin, and PoolObject parks registered objects
 * inactive under the container and destroys any other object after a second.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public partial class ObjectPool : MonoBehaviour
{
    /// <summary>
    /// Set by Awake, so it refers to the most recently awakened ObjectPool.
    /// </summary>
    public static ObjectPool instance;
    public GameObject[] objectPrefabs;
    /// <summary>
    /// Buffer counts are matched to objectPrefabs by position; prefabs past the end of this array
    /// use defaultBufferAmount.
    /// </summary>
    public int[] amountToBuffer;
    public int defaultBufferAmount = 3;

    protected GameObject containerObject;
    public List<LinkedList<GameObject>> pooledObjects = new List<LinkedList<GameObject>>();
    /// <summary>
    /// Keyed by GetInstanceID of every object the pool instantiated, idle or in use, with its pool
    /// index as the value; PoolObject only re-pools objects listed here.
    /// </summary>
    private Dictionary<int, int> objIdPresenceInPools = new Dictionary<int, int>();
    private Dictionary<string, int> nameToIndexDict = new Dictionary<string, int>();

    /// <summary>
    /// With both flags as initialized, Initialize creates the container and returns without
    /// preloading, and the slot counters are left untouched.
    /// </summary>
    private bool ENABLE_POOL = true;
    private bool LEAN_POOLING = true;

    //如果不是LEAN_POOL模式，记录最多使用了几个同种类的GameObject
    static Dictionary<string, int> maximumUsedSlots = new Dictionary<string, int>();

    public static Dictionary<string, int> GetMaximumUsedSlots()
    {
        return maximumUsedSlots;
    }


 void Awake()
    {
        instance = this;
    }

	public  bool isFromPool(GameObject go)
	{
		 // True for any object the pool instantiated and registered, whether it is idle in a list
		 // or currently handed out.
		 return objIdPresenceInPools.ContainsKey(go.GetInstanceID());
	}
	
	public void DestroyAllObjects()
	{
		// Only idle objects are in these lists, so objects still handed out are not destroyed
		// here; their IDs are cleared below, so a later PoolObject call destroys them instead of
		// pooling them.
		foreach(LinkedList<GameObject> list in pooledObjects)
		{
			foreach(GameObject go in list)
			{
				if(go != null)
					Destroy(go);
			}			
		}
		// After this the pool starts empty again; pools are registered anew on later requests or
		// by Initialize.
		pooledObjects = new List<LinkedList<GameObject>>();
		objIdPresenceInPools.Clear();
		nameToIndexDict.Clear();
		maximumUsedSlots.Clear();		
		// The container is destroyed too, so Initialize has to run again before the next request
		// creates objects.
		Destroy(containerObject);
	}
	
    public void Initialize()
    {
        Debug.LogWarning("OBJECT POOL INIT");
        containerObject = new GameObject("ObjectPool");
        DontDestroyOnLoad(containerObject);

        // In lean mode nothing is preloaded, and pools are created lazily per name by
        // GetObjectForType(GameObject).
        if (!ENABLE_POOL || LEAN_POOLING)
        {
            return;
        }
        {
            int index = 0;
            foreach (GameObject prefab in objectPrefabs)
            {
                pooledObjects.Add(new LinkedList<GameObject>());
                nameToIndexDict[prefab.name] = index;
                maximumUsedSlots[prefab.name] = 0;
                int amount = 0;
                // Example: three prefabs with an amountToBuffer of length 2 buffer
                // amountToBuffer[0], then amountToBuffer[1], then 3 for the third prefab.
                if (index < amountToBuffer.Length)
                {
                    amount = amountToBuffer[index];
                }
                else
                {
                    amount = defaultBufferAmount;
                }

                // Each buffered object goes through PoolObject, which in this non-lean branch
                // decrements the slot counter, so buffering 3 leaves it at -3 until it is reset to
                // 0 after the loop.
                for (int i = 0; i < amount; ++i)
                {
                    GameObject newObj = Instantiate(prefab) as GameObject;
                    newObj.name = prefab.name;
                    objIdPresenceInPools.Add(newObj.GetInstanceID(), index);
                    newObj.transform.parent = containerObject.transform;
                    newObj.SetActiveRecursively(true);
                    DontDestroyOnLoad(newObj);
                    PoolObject(newObj);
                }

                //prepare for normal pooling
                maximumUsedSlots[prefab.name] = 0;

                index++;
            }//foreach

        }
    }

    public GameObject GetObjectForType(GameObject objectType)
    {
        int index = 0;
        // An unknown name gets a new empty list at the next index, so any prefab can be pooled
        // without being listed in objectPrefabs.
        if (!nameToIndexDict.TryGetValue(objectType.name, out index))
        {
            int count = pooledObjects.Count;
            nameToIndexDict[objectType.name] = count;
            index = count;
            pooledObjects.Add(new LinkedList<GameObject>());
        }
        
        // An empty list gets one new registered instance, which is parked through PoolObject, so
        // the code below can take the first entry in both cases.
        if (pooledObjects[index].Count == 0)
        {
            GameObject newObj = Instantiate(objectType) as GameObject;
            newObj.name = objectType.name;
            objIdPresenceInPools.Add(newObj.GetInstanceID(),index);
            newObj.transform.parent = containerObject.transform;
            newObj.SetActiveRecursively(true);
            DontDestroyOnLoad(newObj);
            PoolObject(newObj);
        }

        //get first from list
        GameObject obj = pooledObjects[index].First.Value;
        pooledObjects[index].RemoveFirst();
        // Returned objects are active and at the origin; the caller positions them.
        obj.transform.position = new Vector3(0f, 0f, 0f);

        obj.SetActiveRecursively(true);
        return obj;
    }



    /// <summary>
    /// Gets an GameObject object from the pool. return null if pool is empty
    /// </summary>
    /// <param name="objectType"></param>
    /// <returns></returns>
    public GameObject GetObjectForType(string objectType, bool onlyPooled)
    {
        int index = 0;
        // Unlike the GameObject overload, this overload does not register unknown names and
        // returns null for them.
        if (!nameToIndexDict.TryGetValue(objectType, out index))
        {
            return null;
        }

        if (pooledObjects[index].Count>0) //からじゃない
        {
            //get first from list
            GameObject obj = pooledObjects[index].First.Value;
            pooledObjects[index].RemoveFirst();
            
            if(!LEAN_POOLING)
                maximumUsedSlots[objectType]++;
            obj.transform.position = new Vector3(0f, 0f, 0f);
            obj.SetActiveRecursively(true);
            return obj;
        }
        else
        {
            //empty
            if (onlyPooled)
            {
                return null;
            }
            else
            {
                // A fallback instance is not added to objIdPresenceInPools, so handing it to
                // PoolObject destroys it after one second instead of pooling it.
                GameObject prefab = objectPrefabs.FirstOrDefault(p => p != null && p.name == objectType);
                GameObject newObj = prefab != null ? Instantiate(prefab) as GameObject : null;
                return newObj;
            }
        }

    }

    public void PoolObject(GameObject obj)
    {
        int type;
        if (objIdPresenceInPools.TryGetValue(obj.GetInstanceID(), out type))
        {
            if(!LEAN_POOLING)
                maximumUsedSlots[objectPrefabs[type].name]--;

            
            // Setting transform.parent keeps the world transform, which can alter localScale under
            // the container, so the scale is saved and restored.
            Vector3 v = obj.transform.localScale;
            if (obj.transform.parent != containerObject.transform)
            {
                obj.transform.parent = containerObject.transform;
            }
            obj.transform.localScale = v;
      
            obj.SetActiveRecursively(false);
    
            obj.transform.position = new Vector3(-1000f, 0, -1000f);

            // AddFirst, together with taking First in the getters, makes reuse last-in, first-out:
            // the most recently returned object is the next one handed out.
            pooledObjects[type].AddFirst(obj);
        }
        else
        {
            // Objects the pool did not register, including fallback instances from the string
            // overload, are destroyed after a one-second delay.
            Destroy(obj, 1f);
        }
        
        
    }
}
