/*
 * A Unity-serializable pair of a resource name and an include flag, exposed through plain get/set
 * properties over its private serialized fields.
 */
using UnityEngine;

[System.Serializable]
public class ResourceBundlingConfig
{
    [SerializeField] private string _resourceName;  // data/FishInfo
    [SerializeField] private bool _included;        // flag

    // ctor
    public ResourceBundlingConfig()
    {}


    // props
    public string resourceName
    {
        get { return _resourceName;}
        set { _resourceName = value;}
    }

    public bool included
    {
        get { return _included;}
        set { _included = value;}
    }
}
