/*
 * Supplies the revision-checked cache base with what is specific to remote data: a lazily created
 * single instance, the cache file name, a fetch through the remote data service, and a revision
 * check sent to the same service.
 */
using SharedTypes;

class RemoteDataCache : BaseRevisionedCache<RemoteData>
{
    RemoteDataCache(){}
    #region Singleton
    private static RemoteDataCache m_instance;
    public static RemoteDataCache Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new RemoteDataCache();
            }
            return m_instance;
        }
    }
    #endregion Singleton

    #region Abstraction Overriding
    protected override string cachedFileName { get { return "remoteData.bin"; } }
    protected override System.Action<System.Action<RemoteData>> RequestRemoteData 
    { 
        get
        {
            return onCompleteCallback =>
            {
                // The response code is discarded, and only the data, which may be null, reaches
                // the callback.
                RemoteDataServiceProxy.remoteInstance.GetRemoteData((data, resp) =>
                {
                    onCompleteCallback(data);
                });
            };
        } 
    }

    protected override System.Action<RevisionData, System.Action<bool>> ValidateLocalData
    {
        get
        {
            return (revisionData, onCompleteCallback) =>
            {
                RemoteDataServiceProxy.remoteInstance.ValidateRevision(revisionData.revision, (result, code) => onCompleteCallback(result));
            };
        }
    }

    protected override RevisionData revisionData
    {
        get
        {
            // Reads cached_data, so a cached copy must already exist.
            return new RevisionData {revision = cached_data.Revision};
        }
    }
    #endregion Abstraction Overriding
}
