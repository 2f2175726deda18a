/*
 * Template for one mission logic entry, looked up by id through StorageBase<LogicData> and holding
 * the trigger and action wrappers edited in Unity. Triggers and ActionsOnComplete expose read-only
 * views of the lists. GetInstance builds a LogicInstance from copies of them, and those copies
 * carry the run-time state.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections.ObjectModel;
using Logic;
using Ether;

[System.Serializable]
public class LogicData : IStorageData
{
    [SerializeField]
    private int m_id;
    [SerializeField]
    private string m_name = string.Empty;
    [SerializeField]
    private List<TriggerWrapper> m_triggers = new List<TriggerWrapper>();
    [SerializeField]
    private List<ActionWrapper> m_actionsOnComplete = new List<ActionWrapper>();

    /// <summary>
    /// Starts with id -1; no member in this class assigns it afterwards.
    /// </summary>
    public LogicData()
    {
        m_id = -1;
    }

    static public LogicData Get(int id)
    {
        return StorageBase<LogicData>.Instance.Get(id);
    }

    static public bool Exist(int id)
    {
        return StorageBase<LogicData>.Instance.Contains(id);
    }

    public int Id
    {
        get { return m_id; }
    }
    public string Name
    {
        get { return m_name; }
    }
    /// <summary>
    /// Read-only view over the live list, so callers cannot add or remove entries, though the
    /// wrapper objects themselves are shared.
    /// </summary>
    public ReadOnlyCollection<TriggerWrapper> Triggers
    {
        get
        {
            return m_triggers.AsReadOnly();
        }
    }

    public ReadOnlyCollection<ActionWrapper> ActionsOnComplete
    {
        get
        {
            return m_actionsOnComplete.AsReadOnly();
        }
    }
    
    /// <summary>
    /// Each call returns a separate instance in state None with its own copy of every wrapper.
    /// </summary>
    public LogicInstance GetInstance()
    {
        return new LogicInstance(this);
    }
}
