/*
 * Calls the remote GoogleQuestsRewardsService with the same two-call shape as the FBRewards proxy.
 * ValidateRevision sends a revision and yields a bool, and GetGoogleQuestsRewards downloads the
 * GoogleRewards data. Both use a shared, lazily created instance and a URL rebuilt from the
 * current base address on each call.
 */
using System.IO;
using SharedTypes;

public class GoogleQuestsRewardsServiceProxy
{
    private static GoogleQuestsRewardsServiceProxy _instance = null;

    private string BASE_URL
    {
        get
        {
            return RemoteWebServerConfig.BaseUrl + "GoogleQuestsRewardsService/";
        }
    }

    public static GoogleQuestsRewardsServiceProxy remoteInstance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GoogleQuestsRewardsServiceProxy();
            }

            return _instance;

        }
    }
    public void ValidateRevision(int revision, System.Action<bool, SharedConsts.ServerResponseCodes> callback)
    {

        // The endpoint name matches the one in FBRewardsServiceProxy, but BASE_URL places it under
        // GoogleQuestsRewardsService/, so the two calls never share a URL.
        string url = BASE_URL + "ValidateRevision";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        byte[] buffer = Spark.Serialize(revision);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                bool response = false;
                if (bytes != null) response = Spark.Deserialize<bool>(bytes);
                callback(response, status);
            }
        }, false);
    }
    public void GetGoogleQuestsRewards(System.Action<GoogleRewards, SharedConsts.ServerResponseCodes> callback)
    {

        string url = BASE_URL + "GetGoogleQuestsRewards";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                // Stays null when no bytes arrive; the status code is passed on either way.
                GoogleRewards response = null;
                if (bytes != null) response = Spark.Deserialize<GoogleRewards>(bytes);
                callback(response, status);
            }
        }, false);
    }
}
