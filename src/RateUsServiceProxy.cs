/*
 * Calls the remote RateUsService. GetRateUs downloads an OfferRateUs, ValidateRateUs sends a
 * revision number and returns a bool, and GetServerTime returns an int from the same service. Each
 * reply is deserialized in a wrapper around the caller's callback, with a default value when no
 * bytes arrive, and the status code is passed through with it.
 */
using System.IO;
using SharedTypes;

public class RateUsServiceProxy
{
    private static RateUsServiceProxy _instance = null;

    private string BASE_URL
    {
        get
        {
            return RemoteWebServerConfig.BaseUrl + "RateUsService/";
        }
    }

    public static RateUsServiceProxy remoteInstance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new RateUsServiceProxy();
            }

            return _instance;
        }
    }

    public void GetRateUs(System.Action<OfferRateUs, SharedConsts.ServerResponseCodes> callback)
    {
        string url = BASE_URL + "GetRateUs";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                OfferRateUs response = null;
                if (bytes != null) response = Spark.Deserialize<OfferRateUs>(bytes);
                callback(response, status);
            }
        }, false);
    }
    public void ValidateRateUs(int revision, System.Action<bool, SharedConsts.ServerResponseCodes> callback)
    {
        string url = BASE_URL + "ValidateRateUs";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // Only the revision goes into the body, framed as a 4-byte length plus its serialized
        // bytes.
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
        }, false
        );
    }
    public void GetServerTime(System.Action<int, SharedConsts.ServerResponseCodes> callback)
    {
        string url = BASE_URL + "GetServerTime";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                // Falls back to 0 when no bytes arrive, so a zero time with a failing status means
                // the request failed, not that the server reported zero.
                int response = 0;
                if (bytes != null) response = Spark.Deserialize<int>(bytes);
                callback(response, status);
            }
        }, false
        );
    }
}
