/*
 * Loads assets from registered AssetBundles before falling back to Unity's Resources. Bundles are
 * kept in lists keyed by the lower-cased path they were registered under, and a path can hold
 * several bundles. ExLoad tries the full lower-cased asset path as a key first, then each shorter
 * leading prefix, and loads from the first bundle that contains the asset. The static Load
 * overloads send calls through GameCore's ResourcesEx when there is one, and otherwise go straight
 * to Resources.Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ResourcesEx
{
    Dictionary<string, List<AssetBundle>> _assetBundles;

    public ResourcesEx()
    {
        _assetBundles = new Dictionary<string, List<AssetBundle>>();
    }

    /// <summary>
    /// Creates the path's list on first use, so one path can gather several bundles; a null bundle
    /// is stored as well and later skipped by ExLoad.
    /// </summary>
    private bool _addBundle(string path, AssetBundle bundle)
    {
        if (_assetBundles == null)
        {
            _assetBundles = new Dictionary<string, List<AssetBundle>>();
        }

        List<AssetBundle> bundles = null;

        if (!_assetBundles.TryGetValue(path, out bundles))
        {
            bundles = new List<AssetBundle>();
            _assetBundles[path] = bundles;
        }

        if (bundles != null)
        {
            bundles.Add(bundle);
            return true;
        }

        return false;
    }

    /// <summary>
    /// An unknown path gives an empty list, which callers can iterate without a null check.
    /// </summary>
    private IEnumerable<AssetBundle> _getBundles(string path)
    {
        List<AssetBundle> bundles = null;

        if (!_assetBundles.TryGetValue(path, out bundles))
        {
            bundles = new List<AssetBundle>();
        }

        return bundles;
    }

    public void AddAssetBundle(string path, AssetBundle assetBundle)
    {
        Debug.Log("Adding Resources Asset with path: " + path);
        _addBundle(path.ToLower(), assetBundle);
    }

    /// <summary>
    /// For "UI/Icons/Coin" the keys tried are "ui/icons/coin", then "ui/icons", then "ui". Within
    /// each key, bundles are checked in the order they were added. Contains and Load use the path
    /// with its original casing; only the key lookup is lower-cased.
    /// </summary>
    public UnityEngine.Object ExLoad(string path)
    {
        var pathParts = path.ToLower().Split('/');

        var pathPartsLen = pathParts.Length;
        for (var pathPartLen = pathPartsLen; pathPartLen > 0; pathPartLen--)
        {
            var checkPath = string.Join("/", pathParts, 0, pathPartLen);
            foreach (var assetBundle in _getBundles(checkPath))
            {
                if (assetBundle != null && assetBundle.Contains(path))
                {
                    return assetBundle.Load(path);
                }
            }
        }

        return Resources.Load(path);
    }

    /// <summary>
    /// Same prefix search as the single-argument overload, but both the bundle and the Resources
    /// fallback load with the given type.
    /// </summary>
    public UnityEngine.Object ExLoad(string path, Type type)
    {
        var pathParts = path.ToLower().Split('/');

        var pathPartsLen = pathParts.Length;
        for (var pathPartLen = pathPartsLen; pathPartLen > 0; pathPartLen--)
        {
            var checkPath = string.Join("/", pathParts, 0, pathPartLen);
            foreach (var assetBundle in _getBundles(checkPath))
            {
                if (assetBundle != null && assetBundle.Contains(path))
                {
                    return assetBundle.Load(path, type);
                }
            }
        }

        return Resources.Load(path, type);
    }

    /// <summary>
    /// When GameCore has no ResourcesEx, registered bundles are bypassed and only Resources is
    /// searched.
    /// </summary>
    public static UnityEngine.Object Load(string path)
    {
        if (GameCore.getResourcesEx() != null)
        {
            return GameCore.getResourcesEx().ExLoad(path);
        }

        return Resources.Load(path);
    }

    public static UnityEngine.Object Load(string path, Type type)
    {
        if (GameCore.getResourcesEx() != null)
        {
            return GameCore.getResourcesEx().ExLoad(path, type);
        }

        return Resources.Load(path, type);
    }

    public static bool useLocalLoadOnly = false;
}
