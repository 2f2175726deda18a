/*
 * Represents one named asset bundle. It works out where the bundle lives on the running platform,
 * can ask an HTTP server for its size, loads it, and hands out assets from it. GetResource picks a
 * source per platform and streams progress into fields the owning loader polls. On success it
 * stores the bundle in a static cache keyed by name plus version, so any later instance with the
 * same key reuses it without another load. GetResourceSize consults the same cache first. Asset
 * accessors expect GetResource to have finished successfully.
 */
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Common
{
	public class RemoteResource
	{
		public enum ResourcesMode
		{
			Creatures,
			Abilities
		}

		/// <summary>
		/// Resource path under which a loaded bundle is registered with the game's resource
		/// registry; an empty path means it is not registered.
		/// </summary>
		private string _path = string.Empty;

		private const string _assetBundlePath = "http://localhost/unityapp/assetbundles/";

		private WWW _downloader;

		private bool _is_loaded;

		private bool _get_size_finished;

		private bool _is_failed;

		private float _progress;

		private int _content_length;

		/// <summary>
		/// Version taken from the bundle info; when null, VersionNumber.ClientVersion is used for
		/// both the cache key and the load call.
		/// </summary>
		private int? _overrideVersion;

		private BundleLoader.BundleInfo _bundleInfo;

		private static bool ANDROID_USE_LOCALBUNDLES = true;

		private static bool PC_USE_STREAMINGASSETBUNDLES = true;

		private static bool HTTP_BUNDLES_USE_OVERRIDE = false;

		private static string HTTP_BUNDLES_DOWNLOAD_OVERRIDE_URL = "http://192.168.20.175:8080/";

		/// <summary>
		/// Base address for HTTP bundles: the override address when the flag is set, otherwise the
		/// game's configured bundle address.
		/// </summary>
		public string HTTP_BUNDLES_PATH
		{
			get
			{
				if (HTTP_BUNDLES_USE_OVERRIDE)
				{
					return HTTP_BUNDLES_DOWNLOAD_OVERRIDE_URL;
				}
				else
				{
					return GameCore.bundleAddress;
				}
			}
		}

		/// <summary>
		/// Infos of the bundles GetResource has started loading since the last flush; a cache hit
		/// adds nothing.
		/// </summary>
		private static List<BundleLoader.BundleInfo> _currentDownloadedBundleInfos = new List<BundleLoader.BundleInfo>();

		/// <summary>
		/// Bundles loaded by any instance, keyed by name concatenated with version; for example,
		/// "creatures" and 12 give "creatures12".
		/// </summary>
		private static Dictionary<string, AssetBundle> _currentDownloadedBundles = new Dictionary<string, AssetBundle>();

		public AssetBundle _assetBundle = null;

		public int ContentLength
		{
			get { return _content_length; }
		}

		public bool GetSizeFinished
		{
			get { return _get_size_finished; }
		}



		public RemoteResource(BundleLoader.BundleInfo binfo)
		{
			_path = binfo.mPath;
			_bundleInfo = binfo;
			_overrideVersion = binfo.mVersion;
		}

		/// <summary>
		/// Used as a path segment on the Android, iPhone and standalone branches of GetUrl.
		/// </summary>
		public static string GetPlatformNamePostfix()
		{
			return "android";
		}

		/// <summary>
		/// Needs a loaded bundle, because _assetBundle stays null until GetResource succeeds.
		/// </summary>
		public UnityEngine.Object GetMainResourceObject()
		{
			return _assetBundle.mainAsset;
		}

		public bool Contains(string name)
		{
			return _assetBundle.Contains(name);
		}

		/// <summary>
		/// In local-only mode this returns a request wrapping nothing, whose IsLoaded is false and
		/// whose object is null. Otherwise it starts an async load of the named asset, or logs and
		/// returns null when the bundle lacks it. The mode argument is not read.
		/// </summary>
		public AsyncResourceRequest GetAsyncResourceObjectByName(string name, ResourcesMode res = ResourcesMode.Creatures)
		{
			if (ResourcesEx.useLocalLoadOnly)
			{
				var request = new AsyncResourceRequest(null);
				return request;
			}
			if (_assetBundle.Contains(name))
			{
				var request = _assetBundle.LoadAsync(name, typeof (UnityEngine.Object));
				var loader = new AsyncResourceRequest(request);
				return loader;
			}
			Debug.LogError("Cant find resource " + name);
			return null;
		}

		/// <summary>
		/// Local-only mode reads editor prefabs by project path, trying the unit prefab folder
		/// first and then the module folder. Bundle mode loads synchronously from the loaded
		/// bundle.
		/// </summary>
		public UnityEngine.Object GetResourceObjectByName(string name)
		{
			if (ResourcesEx.useLocalLoadOnly)
			{
				string path = "assets/bundled_resources/prefabs/unit_prefabs/" + name + ".prefab";
				UnityEngine.Object r = Resources.LoadAssetAtPath(path, typeof(UnityEngine.GameObject));
				if (r != null)
				{
					return r;
				}

				path = "assets/bundled_resources/autobuild/models/modules/" + name + ".prefab";
				r = Resources.LoadAssetAtPath(path, typeof(UnityEngine.GameObject));
				if (r != null)
				{
					return r;
				}

				Debug.LogError("Couldn't load resource: " + name);
				return null;
			}
			if (_assetBundle.Contains(name))
			{
				return _assetBundle.Load(name);
			}
			Debug.LogError("Cant find resource " + name);
			return null;
		}

		/// <summary>
		/// Typed variant of the async lookup, with no local-only handling; returns null when the
		/// name is absent.
		/// </summary>
		public AssetBundleRequest GetAsyncResourceObjectByName(string name, Type type)
		{
			if (_assetBundle.Contains(name))
			{
				return _assetBundle.LoadAsync(name, type);
			}
			else
			{
				Debug.LogError("Cant find resource " + name);
				return null;
			}
		}

		public UnityEngine.Object[] GetAllResources()
		{
			if (_assetBundle != null)
			{
				return _assetBundle.LoadAll();
			}
			return null;
		}

		public bool IsLoaded()
		{
			return _is_loaded;
		}

		public bool IsFailed()
		{
			return _is_failed;
		}

		public float GetProgress()
		{
			return _progress;
		}

		/// <summary>
		/// Unload(false) frees the bundle's data while leaving objects already loaded from it
		/// alive; the reset then lets the resource be loaded again.
		/// </summary>
		public void UnloadAssets()
		{
			if (_assetBundle)
			{
				// Для выгрузки кора ассетов надо юзать чтоб не было дубликатов!!!!
				_assetBundle.Unload(false);
			}

			// обязательно очищаем память
			_reset();
		}

		/// <summary>
		/// Leaves _content_length untouched, so a size measured earlier still counts in the
		/// loader's progress and size totals.
		/// </summary>
		private void _reset()
		{
			_downloader = null;
			_is_loaded = false;
			_is_failed = false;
			_get_size_finished = false;
			_progress = 0.0f;
			_assetBundle = null;
		}

		public bool IsHttpLoad()
		{
			return _bundleInfo.mHttpLoad;
		}

		public string GetUrl(bool omitOverride = false)
		{
			string name = _bundleInfo.mName;
			string camelCasedName = name + ".unity3d";
			bool httpLoad = _bundleInfo.mHttpLoad;
			if (_bundleInfo.pathOverride && !omitOverride)
			{
				return _bundleInfo.mCachedPath;
			}
			else if (camelCasedName.StartsWith("file://") || camelCasedName.StartsWith("http://"))
			{
				return camelCasedName;
			}
			else
			{
				if ((Application.platform == RuntimePlatform.OSXWebPlayer) ||
					(Application.platform == RuntimePlatform.WindowsWebPlayer))
				{
					return _assetBundlePath + camelCasedName + "?v=" + VersionNumber.ClientVersion;
				}
				else if ((Application.platform == RuntimePlatform.OSXEditor) ||
					(Application.platform == RuntimePlatform.WindowsEditor))
				{
					string ret;
					// Only editor platforms reach this point, so the platform test holds and the
					// flag alone chooses between the data folder and a sibling AssetBundles
					// folder.
					if (PC_USE_STREAMINGASSETBUNDLES && Application.platform != RuntimePlatform.WindowsPlayer)
					{
						ret = "file://" + Application.dataPath + "/" + camelCasedName;
					}
					else
					{
						ret = "file://" + Application.dataPath + "/../AssetBundles/" + camelCasedName;
					}
					return ret;
				}
				else if (Application.platform == RuntimePlatform.Android)
				{
					Debug.Log("Downloading: " + camelCasedName);
					// Local Android bundles are read from the package unless flagged for HTTP.
					// HTTP URLs are built from the base address, the bundle version string, the
					// platform segment, and then the http folder.
					if (ANDROID_USE_LOCALBUNDLES && !httpLoad)
					{
						return "jar:file://" + Application.dataPath + "!/assets/" + camelCasedName;
					}
					else
					{
						return HTTP_BUNDLES_PATH + VersionNumber.HTTPBundlesVersionString + "/" + GetPlatformNamePostfix() + "/http/" + camelCasedName;
					}
				}
				else if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					Debug.Log("Downloading: " + camelCasedName);
					if (!httpLoad)
					{
						return "file://" + Application.dataPath + "/" + GetPlatformNamePostfix() + "/" + camelCasedName;
					}
					else
					{
						return HTTP_BUNDLES_PATH + VersionNumber.HTTPBundlesVersionString + "/" + GetPlatformNamePostfix() + "/http/" + camelCasedName;
					}
				}
				else
				{
					Debug.Log("Downloading(standalone): " + camelCasedName);
					Debug.Log("Path: " + Application.dataPath + "/../assetbundles/" + GetPlatformNamePostfix() + "/" + camelCasedName);
					if (!httpLoad)
					{
						return Application.dataPath + "/../assetbundles/" + GetPlatformNamePostfix() + "/" + camelCasedName;
					}
					else
					{
						return Application.dataPath + "/../assetbundles/" + GetPlatformNamePostfix() + "/http/" + camelCasedName;
					}
				}
			}
		}

		public static List<BundleLoader.BundleInfo> GetCurrentDownloadingBundles()
		{
			return _currentDownloadedBundleInfos;
		}

		public static void FlushDownloadingBundlesList()
		{
			_currentDownloadedBundleInfos.Clear();
		}

		public bool IsCached()
		{
			// Checks Unity's download cache for the resolved URL under ClientVersion, not under
			// the override version.
			return Caching.IsVersionCached(GetUrl(), VersionNumber.ClientVersion);
		}

		/// <summary>
		/// Sets _content_length to the bytes still to download and sets _get_size_finished once the
		/// size is known. A bundle already in the static cache, or served from a non-HTTP location,
		/// needs no download, so it reports zero right away.
		/// </summary>
		public IEnumerator GetResourceSize()
		{
			_get_size_finished = false;

			string res_name = _bundleInfo.mName;

			// This check uses the same key as GetResource: the override version when one is set,
			// else ClientVersion.
			if (_currentDownloadedBundles.ContainsKey(res_name + (_overrideVersion == null ? VersionNumber.ClientVersion : _overrideVersion.Value)))
			{
				// уже в памяти
				_content_length = 0;
				_is_failed = false;
				_get_size_finished = true;
				yield break;
			}

			var url = GetUrl();
			if (!url.StartsWith("http://"))
			{
				_content_length = 0;
				_is_failed = false;
				_get_size_finished = true;
				yield break;
			}

			// A HEAD request returns headers only, so the size is learned without downloading the
			// bundle.
			UnityWebRequest request = new UnityWebRequest(url, UnityWebRequest.Method.HEAD);
			var response = request.GetResponse();

			while (!response.isDone)
			{
				yield return null;
			}
			
			try
			{
				// An unparsable length marks the resource failed and leaves the finished flag
				// false, which ends the loader's retry loop.
				_content_length = System.Convert.ToInt32(response.headers["Content-Length"]);
				_get_size_finished = true;
			}
			catch
			{
				Debug.LogError("failed to parse content length");
				_is_failed = true;
			}

			yield return null;
		}

		/// <summary>
		/// Loads the bundle and reports through _progress, _is_loaded and _is_failed, which the
		/// owning loader polls. The reset first clears any earlier result, so calling this again
		/// restarts the load.
		/// </summary>
		public IEnumerator GetResource()
		{
			string res_name = _bundleInfo.mName;

			_reset();

			AssetBundle assetBundle = null;
			var version = _overrideVersion == null ? VersionNumber.ClientVersion : _overrideVersion.Value;
			// A bundle already loaded under the same name and version is reused at once, with no
			// new I/O and no entry in the downloading list.
			if(_currentDownloadedBundles.TryGetValue(res_name + version, out assetBundle))
			{
				// уже загружен
				_assetBundle = assetBundle;
				_is_failed = false;
				_is_loaded = true;
				_progress = 1.0f;
				yield break;
			}

			// The web player with caching enabled and Android go through Unity's versioned cache,
			// so a version already cached is read locally instead of downloaded.
			if (Application.isWebPlayer && GameCore.isCachingEnabled())
			{
				_downloader = WWW.LoadFromCacheOrDownload(GetUrl(), version);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				_downloader = WWW.LoadFromCacheOrDownload(GetUrl(), version);
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				if (BundleLoader.AreAdditionalBundlesCached())
				{
					BundleLoader.PrepareDownloadedFileUrls();
				}

				string url = GetUrl();
				string fsUrl = url.Substring("file://".Length) + ".lzma";
				if (File.Exists(fsUrl))
				{
					Debug.Log("decompressed file exists, will map it as assetbundle : " + fsUrl);
					assetBundle = AssetBundle.CreateFromFile(fsUrl);
				}
				else
				{
					Debug.Log("no lzma file,starting LoadFromCacheOrDownload : " + url);
					_downloader = WWW.LoadFromCacheOrDownload(url, version);
				}
			}
			else
			{
				// Other platforms open the file directly and fall back to the versioned cache
				// download only when that returns null.
				assetBundle = AssetBundle.CreateFromFile(GetUrl());
				if (assetBundle == null)
				{
					_downloader = WWW.LoadFromCacheOrDownload(GetUrl(), version);
				}
			}

			// Recorded before the load finishes, so the list names bundles still in flight as well
			// as loaded ones.
			_currentDownloadedBundleInfos.Add(_bundleInfo);

			if (_downloader != null)
			{
				// Stops on completion or on the first error. Progress is copied only while it is
				// below 1, so the loader never sees 1 before the bundle is stored.
				while (!_downloader.isDone && String.IsNullOrEmpty(_downloader.error))
				{
					if (_downloader.progress < 1.0f)
					{
						_progress = _downloader.progress;
					}
					yield return null;
				}
				// In local-only mode assets come from project paths instead, so the download
				// result is ignored and the resource counts as loaded without a bundle.
				if (ResourcesEx.useLocalLoadOnly)
				{
					_is_failed = false;
					_is_loaded = true;
					_progress = 1.0f;
					yield break;
				}
				if (!String.IsNullOrEmpty(_downloader.error))
				{
					Debug.LogError(_downloader.error);
					_is_failed = true;
					_progress = 0.0f;
					yield break;
				}

				// Takes the bundle before disposing the download object.
				_assetBundle = _downloader.assetBundle;
				_downloader.Dispose();
				_downloader = null;
				DebugUtils.Info.LogTaskMemoryUsage("bundle " + _bundleInfo.mName + " loaded");
			}
			else
			{
				_assetBundle = assetBundle;
			}

			if (_assetBundle != null)
			{
				_is_loaded = true;
				// Caching here lets other RemoteResource instances with the same name and version
				// skip loading.
				_currentDownloadedBundles.Add(res_name + version, _assetBundle);

				if (!string.IsNullOrEmpty(_path))
				{
					// Bundles with a path are also registered with the game's resource registry
					// under that path.
					GameCore.getResourcesEx().AddAssetBundle(_path, _assetBundle);
				}
			}
			else
			{
				_is_failed = true;
				// короче не грузится ничо
				_progress = 0.0f;
				Debug.Log("Cant load resource " + res_name);
			}

			_progress = 1.0f;
		}

		/// <summary>
		/// Wraps an async bundle asset load; a null inner request represents a load that was never
		/// started.
		/// </summary>
		public class AsyncResourceRequest
		{
			private AssetBundleRequest _bundleRequest = null;

			public AsyncResourceRequest(AssetBundleRequest bundleRequest)
			{
				_bundleRequest = bundleRequest;
			}
			/// <summary>
			/// Reports completion only; a finished request whose asset is null still counts as
			/// loaded.
			/// </summary>
			public bool IsLoaded()
			{
				// this is not completed not successfully completed
				if (_bundleRequest == null || !_bundleRequest.isDone)
				{
					return false;
				}
				return true;
			}

			public UnityEngine.Object GetLoadedObject()
			{
				// this is not completed not successfully completed
				if (_bundleRequest == null)
				{
					return null;
				}
				if (_bundleRequest.isDone)
				{
					return _bundleRequest.asset;
				}
				return null;
			}
		}
	}
}
