using System.Collections;
using SharedTypes;
using UnityEngine;

namespace Logic
{
  /// <summary>
  /// The game data bundle: tables and texts newer than those built in. It asks the server which
  /// version is current, downloads that version's bundle from the data bundle host when it is newer
  /// than the cached one, and keeps the loaded bundle for the data loaders (assetBundle, null while
  /// the built-in data is used).
  /// </summary>
  public class GameDataManager
  {
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(GameDataManager));

    public const string DATA_BUNDLE_NAME = "gamedata.unity3d";

    /// <summary>
    /// The server's answer to checkServerVersion: null responseCode until it comes.
    /// </summary>
    public class CheckResult
    {
      public SharedConsts.ServerResponseCodes? responseCode;
      public AssetBundleData data;
    }

    public class UpdateAndLoadResult
    {
      public enum ResultType
      {
        None,
        Error,
        NoData,
        LoadedFromCache,
        UpdatedAndLoaded
      }

      public ResultType result = ResultType.None;
    }

    private static GameDataManager s_instance;

    public static GameDataManager instance
    {
      get
      {
        if (s_instance == null) s_instance = new GameDataManager();
        return s_instance;
      }
    }

    public AssetBundle assetBundle { get; private set; }

    public CheckResult checkServerVersion()
    {
      var result = new CheckResult();
      GameDataBundleServiceProxy.remoteInstance.getGameDataBundleDescriptor((data, status) =>
      {
        result.data = data;
        result.responseCode = status;
      });
      return result;
    }

    /// <summary>
    /// Runs on the game's object; the result leaves None when the bundle is loaded or known to be
    /// missing.
    /// </summary>
    public UpdateAndLoadResult checkServerVersionAndLoad()
    {
      var result = new UpdateAndLoadResult();
      GameCore.Instance.StartCoroutine(_checkAndLoad(result));
      return result;
    }

    public static string getBundleUrl(int version)
    {
      return GameCore.dataBundleAddress + version + "/" + Common.RemoteResource.GetPlatformNamePostfix() + "/" + DATA_BUNDLE_NAME;
    }

    private IEnumerator _checkAndLoad(UpdateAndLoadResult result)
    {
      var check = checkServerVersion();
      while (check.responseCode == null)
        yield return null;

      var local = LocalData.Instance;
      bool newer = check.responseCode.Value == SharedConsts.ServerResponseCodes.OK && check.data != null &&
        check.data.version > local.CachedGameDataBundleVersion && check.data.version > VersionNumber.BundlesVersion;

      if (newer)
      {
        if (!string.IsNullOrEmpty(check.data.CDNServer))
          GameCore.dataBundleAddress = check.data.CDNServer;
        string url = getBundleUrl(check.data.version);
        var download = WWW.LoadFromCacheOrDownload(url, check.data.version);
        yield return download;
        if (!string.IsNullOrEmpty(download.error) || download.assetBundle == null)
        {
          _log.Error("Game data bundle {0} failed: {1}", url, download.error);
          result.result = UpdateAndLoadResult.ResultType.Error;
          yield break;
        }
        _setBundle(download.assetBundle);
        local.CachedGameDataUrl = url;
        local.CachedGameDataBundleVersion = check.data.version;
        local.MissionsToRestart = check.data.missionsToRestart;
        LocalData.Save();
        result.result = UpdateAndLoadResult.ResultType.UpdatedAndLoaded;
        yield break;
      }

      // The cached bundle is still current, or the server can't be asked: load it if there is one.
      if (string.IsNullOrEmpty(local.CachedGameDataUrl) || local.CachedGameDataBundleVersion <= VersionNumber.BundlesVersion)
      {
        result.result = UpdateAndLoadResult.ResultType.NoData;
        yield break;
      }
      if (assetBundle == null)
      {
        var cached = WWW.LoadFromCacheOrDownload(local.CachedGameDataUrl, local.CachedGameDataBundleVersion);
        yield return cached;
        if (!string.IsNullOrEmpty(cached.error) || cached.assetBundle == null)
        {
          _log.Error("Cached game data bundle {0} failed: {1}", local.CachedGameDataUrl, cached.error);
          result.result = UpdateAndLoadResult.ResultType.Error;
          yield break;
        }
        _setBundle(cached.assetBundle);
      }
      result.result = UpdateAndLoadResult.ResultType.LoadedFromCache;
    }

    private void _setBundle(AssetBundle bundle)
    {
      if (assetBundle != null && assetBundle != bundle) assetBundle.Unload(false);
      assetBundle = bundle;
    }
  }
}
