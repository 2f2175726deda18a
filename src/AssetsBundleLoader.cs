/*
 * Tracks a set of asset bundles by name and drives them through one of two tasks: loading them, or
 * measuring how much still has to be downloaded. It reports progress and completion to the caller.
 * Bundles enter in one of two ways. AddToParallelLoad starts loading at once. AddToSequentLoad
 * collects them in a single shared queue, which StartLoading or ComputeBundlesSize later walks.
 * Each of those two calls starts a walker coroutine over the queue and a poller over every tracked
 * bundle. The poller sets AllDone and Failed and fires onAllDone once no bundle is still pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using UnityEngine;

public class AssetsBundleLoader : MonoBehaviour
{
	public enum AssetsBundleLoaderTask
	{
		Load,
		ComputeSize
	}

	public enum RESOURCE_STATUS
	{
		STATUS_LOADED,
		STATUS_LOAD_FAILED,
		STATUS_INPROGRESS,
		STATUS_UNKNOWN_RESOURCE
	}

	/// <summary>
	/// Decides what both the queue walker and the poller treat as finished: loaded for Load, size
	/// known for ComputeSize.
	/// </summary>
	private AssetsBundleLoaderTask curTask;

	public Action onAllDone;

	private bool _all_completed;

	private bool _failed;

	/// <summary>
	/// Every tracked RemoteResource keyed by bundle name, whether it was added for parallel or
	/// sequential work; there is at most one entry per name.
	/// </summary>
	private Hashtable _bundles;

	/// <summary>
	/// The one queue shared by all AddToSequentLoad calls; created on first use and dropped by
	/// stopAndReset.
	/// </summary>
	private ResourceLoadingQueue _sequent_bundles_queue;

	public bool AllDone
	{
		get { return _all_completed; }
	}

	public bool Failed
	{
		get { return _failed; }
	}

	public AssetsBundleLoader()
	{
		_bundles = new Hashtable();
	}

	/// <summary>
	/// A name that is already tracked reuses its RemoteResource after unloading its bundle and
	/// resetting its state; otherwise a new one is stored. Either way its GetResource coroutine
	/// starts immediately on this component, so stopAndReset halts it.
	/// </summary>
	public void AddToParallelLoad(BundleLoader.BundleInfo bundleInfo)
	{
		var remoteResource = (Common.RemoteResource)_bundles[bundleInfo.mName];
		if (remoteResource != null)
		{
			(_bundles[bundleInfo.mName] as Common.RemoteResource).UnloadAssets();
			_bundles[bundleInfo.mName] = remoteResource;
		}
		else
		{
			Common.RemoteResource res = new Common.RemoteResource(bundleInfo);
			_bundles.Add(bundleInfo.mName, res);
		}
		StartCoroutine((_bundles[bundleInfo.mName] as Common.RemoteResource).GetResource());
	}

	public ResourceLoadingQueue AddToSequentLoad(BundleLoader.BundleInfo bundleInfo)
	{
		return AddToSequentLoad(bundleInfo, null);
	}

	/// <summary>
	/// The queue argument is replaced by the loader's own queue, so every caller gets and fills
	/// that same instance. As in AddToParallelLoad, a known name reuses its resource after
	/// unloading it, but nothing is started here. Dictionary.Add on the queue throws if the same
	/// name is queued twice.
	/// </summary>
	public ResourceLoadingQueue AddToSequentLoad(BundleLoader.BundleInfo bundleInfo, ResourceLoadingQueue queue)
	{
		if (_sequent_bundles_queue == null)
		{
			queue = _sequent_bundles_queue = new ResourceLoadingQueue(this);
		}
		else
		{
			queue = _sequent_bundles_queue;
		}

		var remoteResource = (Common.RemoteResource)_bundles[bundleInfo.mName];
		if (remoteResource != null)
		{
			// already exists
			(_bundles[bundleInfo.mName] as Common.RemoteResource).UnloadAssets();
			_bundles[bundleInfo.mName] = remoteResource;
		}
		else
		{
			remoteResource = new Common.RemoteResource(bundleInfo);
			_bundles.Add(bundleInfo.mName, remoteResource);
		}
		// bundles to load
		queue.sequentQueue.Add(bundleInfo.mName, remoteResource);

		return queue;
	}

	/// <summary>
	/// Requires a prior AddToSequentLoad, because the queue field is created only there. Clears the
	/// completion flags so AllDone and Failed describe this run.
	/// </summary>
	public void ComputeBundlesSize()
	{
		_all_completed = false;
		_failed = false;
		curTask = AssetsBundleLoaderTask.ComputeSize;

		StartCoroutine(_startSequentTask(_sequent_bundles_queue));
		StartCoroutine(_waitAll());
	}

	/// <summary>
	/// Same sequence as ComputeBundlesSize but in Load mode; bundles added earlier through
	/// AddToParallelLoad are also watched by the poller.
	/// </summary>
	public void StartLoading()
	{
		DebugUtils.Info.LogTaskMemoryUsage("bundle loading started");
		_all_completed = false;
		_failed = false;
		curTask = AssetsBundleLoaderTask.Load;

		StartCoroutine(_startSequentTask(_sequent_bundles_queue));
		StartCoroutine(_waitAll());
	}

	private IEnumerator _startSequentTask(ResourceLoadingQueue queue)
	{
		// Если ассетбандлы уже загружены, то Unity перестает нагружать
		// другое ядро процессора на распаковку. Подробнее здесь:
		// http://forum.unity3d.com/threads/multi-core-decompression-during-asset-bundle-load.346807/.
		var useMulticore = true;
		// In Load mode useMulticore is true, so each GetResource is started without waiting and
		// all queued bundles load together. In ComputeSize mode each size query is awaited before
		// moving to the next bundle.
		foreach (var res in queue.sequentQueue)
		{
			if (BundleLoader.BundlesWillBeDownloadedViaBackgroundDownloader)
			{
				// Wait while Android Background Downloader to download and assemble file, if needed
				if (res.Value.IsHttpLoad())
				{
					string url = res.Value.GetUrl(true);
					// Polls once per frame until the background downloader reports this file
					// complete. GetUrl(true) skips the cached-path override so the lookup uses the
					// regular URL.
					while (!BundlesDownloader.instance.IsFileCachedAndAssembled(url))
					{
						yield return null;
					}
				}
			}
			if (curTask == AssetsBundleLoaderTask.Load)
			{
				if (useMulticore)
				{
					StartCoroutine(res.Value.GetResource());
				}
				else
				{
					while (!res.Value.IsLoaded() && !res.Value.IsFailed())
					{
						yield return StartCoroutine(res.Value.GetResource());
					}
				}
			}
			else if (curTask == AssetsBundleLoaderTask.ComputeSize)
			{
				// Repeats the query until it either records a size or marks the resource failed; a
				// Content-Length parse failure sets the failed flag and ends the loop.
				while (!res.Value.GetSizeFinished && !res.Value.IsFailed())
				{
					yield return StartCoroutine(res.Value.GetResourceSize());
				}
			}
		}
	}

	/// <summary>
	/// Averages per-bundle progress over bundles with a nonzero ContentLength, weighting each
	/// equally rather than by size. Example: of three bundles, one has length 0 and the others are
	/// at 0.5 and 1.0, giving 0.5 × 0.5 + 0.5 × 1.0 = 0.75. ContentLength is set only by a size
	/// query, so before ComputeBundlesSize every bundle is skipped and the result is 0.
	/// </summary>
	public float GetOverallProgress()
	{
		float progress = 0.0f;

		float resoursesCount = 0;
		foreach (DictionaryEntry kv in _bundles)
		{
			var res = (Common.RemoteResource)kv.Value;
			if (res.ContentLength == 0)
			{
				continue;
			}

			resoursesCount += 1.0f;
		}

		float forOneResoursePercent = 1.0f / resoursesCount;

		foreach (DictionaryEntry kv in _bundles)
		{
			var res = (Common.RemoteResource)kv.Value;
			if (res.ContentLength == 0)
			{
				continue;
			}

			progress += forOneResoursePercent * res.GetProgress();
		}

		return progress;
	}

	/// <summary>
	/// Bytes still to download. With the background downloader this is the downloader's own total;
	/// otherwise it is the sum of ContentLength over bundles whose progress is not exactly 1.
	/// Example: lengths 400 and 600 with the first already loaded give 600.
	/// </summary>
	public int GetOverallSize()
	{
		int _size = 0;

		if (BundleLoader.BundlesWillBeDownloadedViaBackgroundDownloader)
		{
			return (int)BundlesDownloader.instance.GetTotalSizeBytes();
		}

		foreach (DictionaryEntry kv in _bundles)
		{
			var res = (Common.RemoteResource)kv.Value;
			if (res.GetProgress() == 1.0f)
			{
				continue;
			}

			_size += res.ContentLength;
		}

		return _size;
	}

	private IEnumerator _waitAll()
	{
		bool all_completed = true;

		while (true)
		{
			all_completed = true;

			// Iterates over a copy because the table can change during the yields below, and a
			// Hashtable enumerator throws once its table is modified.
			foreach (DictionaryEntry kv in new Hashtable(_bundles))
			{
				var res = (Common.RemoteResource)kv.Value;

				if (curTask == AssetsBundleLoaderTask.Load)
				{
					// Each pending bundle adds a 0.1 second wait inside the pass, so a pass with n
					// pending bundles lasts at least n × 0.1 seconds.
					if (!res.IsLoaded() && !res.IsFailed())
					{
						all_completed = false;
						yield return new WaitForSeconds(0.1f);
					}
				}
				else if (curTask == AssetsBundleLoaderTask.ComputeSize)
				{
					if (!res.GetSizeFinished && !res.IsFailed())
					{
						all_completed = false;
						yield return new WaitForSeconds(0.1f);
					}
				}

				// A failed bundle counts as completed above, so the run still ends; callers must
				// read Failed to tell success from failure.
				if (res.IsFailed())
				{
					_failed = true;
				}
			}

			// all bundles completed - time to go!
			if (all_completed)
			{
				// AllDone is set before onAllDone runs, so the callback already sees it as true.
				_all_completed = true;

				Debug.Log("bundle " + curTask + " task finished");
				DebugUtils.DebugAlerts.LogDebugMark("fin.bundles");

				if (curTask == AssetsBundleLoaderTask.Load)
				{
					// Clears the static list of bundles that GetResource recorded during this
					// load.
					Common.RemoteResource.FlushDownloadingBundlesList();
				}

				if (onAllDone != null)
				{
					onAllDone();
				}
				yield break;
			}

			// wait a little and recheck bundles statuses
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Failure is checked before loaded, and a name present with a null value is treated as
	/// unknown.
	/// </summary>
	private RESOURCE_STATUS CheckResourceStatus(string _res_name)
	{
		if (!_bundles.ContainsKey(_res_name))
		{
			Debug.Log("Trying to load unknown resource " + _res_name);
			return RESOURCE_STATUS.STATUS_UNKNOWN_RESOURCE;
		}

		var res = (Common.RemoteResource)_bundles[_res_name];
		if (res == null)
		{
			Debug.Log("Trying to load unknown resource " + _res_name);
			return RESOURCE_STATUS.STATUS_UNKNOWN_RESOURCE;
		}

		if (res.IsFailed())
		{
			return RESOURCE_STATUS.STATUS_LOAD_FAILED;
		}

		if (res.IsLoaded())
		{
			return RESOURCE_STATUS.STATUS_LOADED;
		}

		return RESOURCE_STATUS.STATUS_INPROGRESS;
	}

	public float GetBundleLoadProgress(string res_name)
	{
		if (!_bundles.ContainsKey(res_name))
		{
			Debug.Log("Trying to get load progress for unknown resource " + res_name);
			return 0.0f;
		}

		var res = (Common.RemoteResource)_bundles[res_name];
		if (res == null)
		{
			Debug.Log("Trying to get load progress for unknown resource " + res_name);
			return 0.0f;
		}

		return res.GetProgress();
	}

	public bool isLoaded(string res_name)
	{
		// In the editor this reports true for any name, loaded or not.
		if (CheckResourceStatus(res_name) == RESOURCE_STATUS.STATUS_LOADED || Application.isEditor)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns null for anything not fully loaded, including in-progress and failed bundles.
	/// </summary>
	public Common.RemoteResource GetResource(string res_name)
	{
		if (CheckResourceStatus(res_name) == RESOURCE_STATUS.STATUS_LOADED)
		{
			return (Common.RemoteResource)_bundles[res_name];
		}

		Debug.Log("Resource " + res_name + " not found");
		return null;
	}

	/// <summary>
	/// Falls back to the second creatures bundle when the first is missing or lacks the name. The
	/// fallback is returned without a Contains check.
	/// </summary>
	public Common.RemoteResource GetCreaturesResource(string creatureName)
	{
		var res = GetResource("creatures");
		if (res == null || !res.Contains(creatureName))
		{
			res = GetResource("creatures2");
		}
		if (res == null)
		{
			Debug.Log("creature not loaded : " + creatureName);
		}
		return res;
	}

	/// <summary>
	/// Same two-step lookup as GetCreaturesResource, over the two building bundles.
	/// </summary>
	public Common.RemoteResource GetBuildingResource(string buildingName)
	{
		var res = GetResource("buildings");
		if (res == null || !res.Contains(buildingName))
		{
			res = GetResource("buildings2");
		}
		if (res == null)
		{
			Debug.Log("building not loaded : " + buildingName);
		}
		return res;
	}

	/// <summary>
	/// Stops every coroutine on this component, including in-flight GetResource loads, and forgets
	/// all bundles and the callback. Bundles already stored in RemoteResource's static cache stay
	/// there, so a later load of the same name and version reuses them.
	/// </summary>
	public void stopAndReset()
	{
		StopAllCoroutines();
		_bundles.Clear();
		_sequent_bundles_queue = null;
		curTask = AssetsBundleLoaderTask.Load;
		_all_completed = false;
		_failed = false;
		onAllDone = null;
	}

	private void OnApplicationQuit()
	{
		StopAllCoroutines();
	}
}
