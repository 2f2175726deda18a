using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Base storage class.
/// </summary>
/// <typeparam name="T">Storaged type.</typeparam>
[System.Serializable]
public abstract class StorageBase<T> : ScriptableObject, IStorageBase where T : class, IStorageData, new()
{
    public const int INVALID_ID = -1;

    [HideInInspector]
    [SerializeField]
    protected List<T> m_items = new List<T>();
    private Dictionary<int, System.Object> m_itemsById = new Dictionary<int, System.Object>();
    private static StorageBase<T> m_instance;

    public int Count
    {
        get { return m_items.Count; }
    }

    public static StorageBase<T> Instance
    {
        get
        { 
            // Loads data before handing out the instance; until a storage has been enabled,
            // m_instance is null.
            DataLoader.Run(false);
            return m_instance; 
        }
    }

    /// <summary>
    /// Items enumerator.
    /// </summary>
    public ReadOnlyCollection<T> Items
    {
        get { return m_items.AsReadOnly(); }
    }

    public abstract StorageType StorageType
    {
        get;
    }

    public abstract string BinarySavePath { get; }

    /// <summary>
    /// Called when this instance is enabled.
    /// </summary>
    protected virtual void OnEnable()
    {
        // Rebuilds the id index from the serialized list. Dictionary.Add throws on a duplicate id,
        // and null entries are skipped, so they stay in m_items and Count but can't be found by
        // id.
        foreach(T item in m_items)
        {
            if (item != null)
                m_itemsById.Add(item.Id, item);
        }

        if (m_instance != null)
            Debug.LogWarning("Storage " + StorageType + " already exist. Replace value.");

        // The last enabled storage of this type becomes the shared instance, replacing any earlier
        // one.
        m_instance = this;
    }

    /// <summary>
    /// Gets the random item identifier.
    /// </summary>
    /// <returns>The random item identifier.</returns>
    public int GetRandomId()
    {
        // An empty storage yields INVALID_ID, which Get then turns into null.
        if (m_items.Count == 0)
        {
            Debug.LogError("Storage is empty");
            return INVALID_ID;
        }

        // Range with int bounds excludes the upper bound, so index lies in 0..Count-1.
        int index = UnityEngine.Random.Range(0, m_items.Count);
        T item = m_items[index];
        return item.Id;
    }

    /// <summary>
    /// Gets a random item.
    /// </summary>
    /// <returns>A random item, or null if the storage is empty.</returns>
    public T GetRandomItem()
    {
        int id = GetRandomId();
        return Get(id);
    }

    public T Get(int id)
    {
        System.Object item = null;
        m_itemsById.TryGetValue(id, out item);

        return item as T;
    }

    
    /// <summary>
    /// Replace the specified value.
    /// </summary>
    /// <param name="value">Value.</param>
    public void Replace(T value)
    {
        if(value != null)
        {
            System.Object item = null;
            if(m_itemsById.TryGetValue(value.Id, out item))
            {
                // Matches by reference to the stored object, keeping list position and index in
                // step. Values whose id is not already stored are ignored, so Replace never adds.
                m_items[m_items.FindIndex(i => i == item)] = value;
                m_itemsById[value.Id] = value;
            }
        }
    }

    /// <summary>
    /// Tries to get the item with the specified identifier.
    /// </summary>
    /// <returns><c>true</c>, if the item was found, <c>false</c> otherwise.</returns>
    /// <param name="id">Item identifier.</param>
    /// <param name="value">Value.</param>
    public bool TryGet(int id, out T value)
    {
        System.Object item = null;
        value = null;

        if(!m_itemsById.TryGetValue(id, out item))
        {
            return false;
        }
        else
        {
            // The cast gives null if the stored object is not a T, yet true is still returned.
            value = item as T;
            return true;
        }
    }

    public bool Contains(int id)
    {
        return m_itemsById.ContainsKey(id);
    }
}
