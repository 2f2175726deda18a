using System.Collections.Generic;
using UDebug = UnityEngine.Debug;

/**
 * This class provides a base for prefab storage.
 * The only thing to do when inheriting is to set the required template args.
 * 	
 * Template args:
 * 	TStorage: The derived storage class (template pattern)
 * 	TItem: The type this class holds
 */

public abstract class PrefabStorage<TStorage, TItem> : UnityEngine.MonoBehaviour
	where TStorage : UnityEngine.MonoBehaviour
	where TItem : UnityEngine.MonoBehaviour
{
    // Variables
    // --------------------------------------------
	
	private static TStorage m_instance = null;
    /// <summary>
    /// Entries are configured on the prefab; this class never fills the list itself.
    /// </summary>
    public List<TItem> Storage = new List<TItem>();
	
	
    // Constructors
    // --------------------------------------------

    protected PrefabStorage()
    {
    }
	
	
    // Methods
    // --------------------------------------------

	/** This method will return an instance with the @p FileName inside the directory @p DataPath. 
	 * The class will be cached and repesents a singleton object.
	 * 
	 *  @param dataPath The storage directory
	 *  @param fileName 
	 *  @return An instance of the class derived from Storage
	 * */
	protected static TStorage GetInstance(string dataPath, string fileName)
	{
		// The first successful load is cached for the process; later calls ignore their arguments
		// and return the cached instance.
		if (m_instance == null) 
		{
			UnityEngine.GameObject obj = (UnityEngine.GameObject)UnityEngine.Resources.Load(dataPath + fileName);

			if(obj == null)
			{
				UDebug.LogError(
					string.Format("Load storage failed - File {0} not found!", dataPath + fileName)
					);
				// Failures are not cached, so a later call retries the load.
				return null;
			}
	
			// The prefab asset itself is used, not an instantiated copy.
			m_instance = obj.GetComponent<TStorage>();
	
			if(m_instance == null)
			{
				UDebug.LogError("Load storage failed - Component not found!");
				return null;
			}
		}
	
		return m_instance;
	}
	
	
} // class PrefabStorage
