using System;
using SharedTypes;
using Common.Logger;
using IO = System.IO;

/// <summary>
/// Keeps the last copy of a server document in a file, and asks the server again only when it
/// says that copy's revision is no longer current. A subclass names the file and makes the
/// requests.
/// </summary>
public abstract class BaseRevisionedCache<T> where T : class
{
    private static readonly Logger _log = Logger.get(typeof(BaseRevisionedCache<T>));

    protected T cached_data;
    private bool m_loadTried;

    protected abstract string cachedFileName { get; }

    /// <summary>
    /// Fetches the whole document; the callback gets null when none came.
    /// </summary>
    protected abstract Action<Action<T>> RequestRemoteData { get; }

    /// <summary>
    /// Asks whether the given revision is current; the callback gets false when it is not or when
    /// the server did not answer.
    /// </summary>
    protected abstract Action<RevisionData, Action<bool>> ValidateLocalData { get; }

    /// <summary>
    /// The revision of cached_data; read only while cached_data is set.
    /// </summary>
    protected abstract RevisionData revisionData { get; }

    private string FullDataPath
    {
        get { return string.Format("{0}/{1}", GameCore.persistentDataPath, cachedFileName); }
    }

    /// <summary>
    /// Calls onComplete with the cached copy when the server confirms it, else with a fresh copy,
    /// which then replaces the cached one and its file; the cached copy when no fresh one came (a
    /// request before the session exists fails both calls); null when no copy could be had.
    /// </summary>
    public void GetData(Action<T> onComplete)
    {
        if (cached_data == null && !m_loadTried)
        {
            m_loadTried = true;
            cached_data = Load();
        }

        if (cached_data == null)
        {
            Request(onComplete);
            return;
        }

        ValidateLocalData(revisionData, isValid =>
        {
            if (isValid)
                onComplete(cached_data);
            else
                Request(onComplete);
        });
    }

    private void Request(Action<T> onComplete)
    {
        RequestRemoteData(data =>
        {
            if (data != null)
            {
                cached_data = data;
                Save(data);
            }
            onComplete(cached_data);
        });
    }

    private T Load()
    {
        if (!IO.File.Exists(FullDataPath))
            return null;
        try
        {
            return Spark.Deserialize<T>(IO.File.ReadAllBytes(FullDataPath));
        }
        catch (Exception e)
        {
            _log.Error("Reading cached {0} failed: {1}", cachedFileName, e.Message);
            return null;
        }
    }

    private void Save(T data)
    {
        try
        {
            IO.File.WriteAllBytes(FullDataPath, Spark.Serialize(data));
        }
        catch (Exception e)
        {
            _log.Error("Writing cached {0} failed: {1}", cachedFileName, e.Message);
        }
    }
}
