/*
 * Calls the remote FBRewardsService through a shared, lazily created instance. ValidateRevision
 * sends a revision number and reports a bool, and GetFBRewards downloads the FBRewards data. Each
 * call builds its URL from the base address current at the time of the call.
 */
using System.IO;
using SharedTypes;

public class FBRewardsServiceProxy
{
    private static FBRewardsServiceProxy _instance = null;

    private string BASE_URL
    {
        get
        {
            return RemoteWebServerConfig.BaseUrl + "FBRewardsService/";
        }
    }

    public static FBRewardsServiceProxy remoteInstance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new FBRewardsServiceProxy();
            }

            return _instance;

        }
    }
    public void ValidateRevision(int revision, System.Action<bool, SharedConsts.ServerResponseCodes> callback)
    {

        string url = BASE_URL + "ValidateRevision";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // The int revision is Spark-serialized and written after its 4-byte length, as the body's
        // only field.
        byte[] buffer = Spark.Serialize(revision);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                // Defaults to false when the reply has no bytes, so callers must read the status
                // to tell a failed request from a false answer.
                bool response = false;
                if (bytes != null) response = Spark.Deserialize<bool>(bytes);
                callback(response, status);
            }
        }, false);
    }
    public void GetFBRewards(System.Action<FBRewards, SharedConsts.ServerResponseCodes> callback)
    {

        string url = BASE_URL + "GetFBRewards";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                FBRewards response = null;
                if (bytes != null) response = Spark.Deserialize<FBRewards>(bytes);
                callback(response, status);
            }
        }, false);
    }
}
