/*
 * Fetches the Google quests rewards bundle through a remote service proxy and asks whether a
 * bundle's revision is still current; both methods only hand the proxy's result to the caller's
 * callback.
 */
using SharedTypes;

class GoogleRewardsProcessor
{
    private static GoogleRewardsProcessor m_instance;

    private GoogleRewardsProcessor()
    {
    }

    /// <summary>
    /// Created on first read and reused on every later read.
    /// </summary>
    public static GoogleRewardsProcessor Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new GoogleRewardsProcessor();
            }
            return m_instance;
        }
    }

    public void RequestGQRewardsData(System.Action<GoogleRewards> onGetGQRewardsData)
    {
        GoogleQuestsRewardsServiceProxy.remoteInstance.GetGoogleQuestsRewards((rewardsData, resp) =>
        {
            onGetGQRewardsData(rewardsData);
        });
    }

    public void ValidateGQRewardsData(GoogleRewards rewardsData, System.Action<bool> onValidateRewardsData)
    {
        // A null bundle is reported as not current and no remote call is made.
        if (rewardsData != null)
        {
            GoogleQuestsRewardsServiceProxy.remoteInstance.ValidateRevision(rewardsData.Revision, (isActual, resp) =>
            {
                onValidateRewardsData(isActual);
            });
        }
        else
        {
            onValidateRewardsData(false);
        }
    }
}
