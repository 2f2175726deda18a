using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The asset bundles of the game, as the startup scene lists them (each with the level that needs
/// it), loaded through the AssetsBundleLoader beside it. Starting bundles come with the game,
/// additional ones (mHttpLoad) from the bundle host; each kind is marked cached for the client
/// version once it has loaded, so a later start knows it is there.
/// </summary>
public class BundleLoader : MonoBehaviour
{
    [Serializable]
    public class BundleInfo
    {
        public string mName;
        public string mPath;
        /// <summary>The level (scene) that needs the bundle, e.g. "startup".</summary>
        public string mLevel;
        /// <summary>Cache version of the bundle, when it differs from the client version.</summary>
        public int? mVersion;
        public bool mHttpLoad;
        /// <summary>Set when the bundle was downloaded in the background: it is read from mCachedPath.</summary>
        public bool pathOverride;
        public string mCachedPath;
    }

    private const string STARTING_BUNDLES_CACHED_KEY = "StartingBundlesCachedVersion";
    private const string ADDITIONAL_BUNDLES_CACHED_KEY = "AdditionalBundlesCachedVersion";

    private static BundleLoader s_instance;

    [SerializeField]
    private List<BundleInfo> _bundles = new List<BundleInfo>();

    public AssetsBundleLoader _assetsLoader;

    /// <summary>
    /// On Android the additional bundles are fetched by the background downloader before they load.
    /// </summary>
    public static bool BundlesWillBeDownloadedViaBackgroundDownloader
    {
        get { return Application.platform == RuntimePlatform.Android; }
    }

    void Awake()
    {
        s_instance = this;
        if (_assetsLoader == null)
            _assetsLoader = GetComponent<AssetsBundleLoader>() ?? gameObject.AddComponent<AssetsBundleLoader>();
    }

    public List<BundleInfo> GetLevelBundles(string level)
    {
        return _bundles.Where(b => b.mLevel == level).ToList();
    }

    public void LoadStarterBundles()
    {
        _load(_bundles.Where(b => !b.mHttpLoad));
    }

    public void LoadAdditionalBundles()
    {
        _load(_bundles.Where(b => b.mHttpLoad));
    }

    public void LoadBundles()
    {
        _load(_bundles);
    }

    private void _load(IEnumerable<BundleInfo> bundles)
    {
        foreach (var bundle in bundles)
            _assetsLoader.AddToSequentLoad(bundle);
        _assetsLoader.StartLoading();
    }

    public static bool AreStartingBundlesCached()
    {
        return PlayerPrefs.GetInt(STARTING_BUNDLES_CACHED_KEY, 0) == VersionNumber.ClientVersion;
    }

    public static bool AreAdditionalBundlesCached()
    {
        return PlayerPrefs.GetInt(ADDITIONAL_BUNDLES_CACHED_KEY, 0) == VersionNumber.ClientVersion;
    }

    public static void MarkStartingBundlesAsCached()
    {
        PlayerPrefs.SetInt(STARTING_BUNDLES_CACHED_KEY, VersionNumber.ClientVersion);
        PlayerPrefs.Save();
    }

    public void MarkAdditionalBundlesAsCached()
    {
        PlayerPrefs.SetInt(ADDITIONAL_BUNDLES_CACHED_KEY, VersionNumber.ClientVersion);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Hands the additional bundles' addresses to the background downloader, when it is used and
    /// they are not there yet. Called once the bundle host is known.
    /// </summary>
    public static void TryStartBackgroundDownloading()
    {
        if (!BundlesWillBeDownloadedViaBackgroundDownloader || AreAdditionalBundlesCached())
            return;
        if (s_instance == null || BundlesDownloader.instance == null)
            return;
        BundlesDownloader.instance.StartDownloading(
            s_instance._bundles.Where(b => b.mHttpLoad).Select(b => new Common.RemoteResource(b).GetUrl(true)));
    }

    /// <summary>
    /// Points the additional bundles at their downloaded files.
    /// </summary>
    public static void PrepareDownloadedFileUrls()
    {
        if (s_instance == null || BundlesDownloader.instance == null)
            return;
        foreach (var bundle in s_instance._bundles.Where(b => b.mHttpLoad))
        {
            bundle.mCachedPath = "file://" + BundlesDownloader.instance.GetCachedFilePath(new Common.RemoteResource(bundle).GetUrl(true));
            bundle.pathOverride = true;
        }
    }
}
