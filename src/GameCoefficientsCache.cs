/*
 * Fills in BaseRevisionedCache's hooks for the game coefficients: the file name, a remote fetch,
 * and a remote check of the kept revision. Each remote call goes through
 * GameCoefficientsServiceProxy.remoteInstance and passes on only the data or the boolean result,
 * dropping the callback's second argument. The private constructor leaves Instance, created on its
 * first read, as the only way to get the cache.
 */
using SharedTypes;

/// <summary>
/// The game coefficients, kept in a file and fetched again only when the server says the kept
/// revision is out of date.
/// </summary>
class GameCoefficientsCache : BaseRevisionedCache<GameCoefficients>
{
    GameCoefficientsCache(){}
    #region Singleton
    private static GameCoefficientsCache m_instance;
    public static GameCoefficientsCache Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new GameCoefficientsCache();
            }
            return m_instance;
        }
    }
    #endregion Singleton

    #region Abstraction Overriding
    protected override string cachedFileName { get { return "gameCoefficients.bin"; } }
    protected override System.Action<System.Action<GameCoefficients>> RequestRemoteData
    {
        get
        {
            return onCompleteCallback =>
            {
                GameCoefficientsServiceProxy.remoteInstance.GetGameCoefficients((data, resp) => onCompleteCallback(data));
            };
        }
    }

    protected override System.Action<RevisionData, System.Action<bool>> ValidateLocalData
    {
        get
        {
            return (revisionData, onCompleteCallback) =>
            {
                GameCoefficientsServiceProxy.remoteInstance.ValidateGameCoefficients(revisionData, (result, code) => onCompleteCallback(result));
            };
        }
    }

    protected override RevisionData revisionData
    {
        get
        {
            // A new RevisionData is made on every read from cached_data, so cached data must exist
            // before this is read.
            return new RevisionData {revision = cached_data.Revision};
        }
    }
    #endregion Abstraction Overriding
}
