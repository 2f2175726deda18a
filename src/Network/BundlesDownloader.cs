/*
 * Starts background downloads of bundle files on the thread pool and reports the total size of
 * files being downloaded. StartDownloading and the download tasks share _sizes under _lock. Awake
 * must run before any path is asked for, because it sets the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Downloads bundle files in the background into the cache folder, each first to a part file that
/// is renamed once whole ("assembled"), so a file under its own name is always complete.
/// </summary>
public class BundlesDownloader : MonoBehaviour
{
    private static readonly HttpClient s_client = new HttpClient();

    public static BundlesDownloader instance { get; private set; }

    private readonly object _lock = new object();
    /// <summary>
    /// An entry keyed by url marks a download as started and holds its Content-Length. The length
    /// is 0 until the headers arrive, or when the server sends none. A finished download keeps its
    /// entry.
    /// </summary>
    private readonly Dictionary<string, long> _sizes = new Dictionary<string, long>();
    private string _folder;

    void Awake()
    {
        instance = this;
        _folder = Path.Combine(Application.temporaryCachePath, "bundles");
        Directory.CreateDirectory(_folder);
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public string GetCachedFilePath(string url)
    {
        // Only the url's file name is kept, so urls ending in the same name share one path.
        return Path.Combine(_folder, Path.GetFileName(new Uri(url).LocalPath));
    }

    public bool IsFileCachedAndAssembled(string url)
    {
        return File.Exists(GetCachedFilePath(url));
    }

    /// <summary>
    /// Bytes of all the files being downloaded, as far as their sizes are known.
    /// </summary>
    public long GetTotalSizeBytes()
    {
        lock (_lock)
        {
            long total = 0;
            foreach (var size in _sizes.Values)
                total += size;
            return total;
        }
    }

    public void StartDownloading(IEnumerable<string> urls)
    {
        foreach (var url in urls)
        {
            lock (_lock)
            {
                // The check and the insert sit under one lock, so the same url starts only one
                // download.
                if (_sizes.ContainsKey(url) || IsFileCachedAndAssembled(url))
                    continue;
                _sizes[url] = 0;
            }
            string target = GetCachedFilePath(url);
            Task.Run(() => _download(url, target));
        }
    }

    private async Task _download(string url, string target)
    {
        string part = target + ".part";
        try
        {
            using (var answer = await s_client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                answer.EnsureSuccessStatusCode();
                // The size is written under the lock because GetTotalSizeBytes reads it from
                // another thread.
                lock (_lock)
                    _sizes[url] = answer.Content.Headers.ContentLength ?? 0;
                using (var file = File.Create(part))
                    await answer.Content.CopyToAsync(file);
            }
            File.Move(part, target, true);
        }
        catch (Exception e)
        {
            Debug.LogError("Bundle download failed: " + url + ": " + e.Message);
            // Removing the entry lets a later StartDownloading try the url again. File.Create then
            // overwrites any leftover part file.
            lock (_lock)
                _sizes.Remove(url);
        }
    }
}
