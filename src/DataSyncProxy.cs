/*
 * Client calls for the remote DataSync endpoints: a reachability ping, downloads of the unit
 * collection and user stats as opaque byte arrays, and uploads of the same. Ping and the two
 * getters send an empty body and pass the callback straight to
 * RemoteWebService.CreateAsyncRequest. The two commit methods send one byte array as a
 * length-prefixed field and decode the reply into a bool.
 */
using System.IO;
using SharedTypes;

public class DataSyncProxy
{
    private static DataSyncProxy _instance = null;

    private string BASE_URL
    {
        get
        {
            return RemoteWebServerConfig.BaseUrl + "DataSync/";
        }
    }

    public static DataSyncProxy remoteInstance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DataSyncProxy();
            }

            return _instance;

        }
    }
    public void Ping(System.Action<SharedConsts.ServerResponseCodes> callback)
    {

        string url = BASE_URL + "Ping";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // Nothing is sent and nothing is decoded; the callback gets only the status code.
        RemoteWebService.CreateAsyncRequest(url, stream, callback,false);
    }
    public void GetUnitCollection(System.Action<byte[], SharedConsts.ServerResponseCodes> callback)
    {

        string url = BASE_URL + "GetUnitCollection";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // The raw reply bytes are handed over undecoded, so interpreting them is up to the caller.
        RemoteWebService.CreateAsyncRequest(url, stream, callback,false);
    }
    public void GetUserStats(System.Action<byte[], SharedConsts.ServerResponseCodes> callback)
    {

        string url = BASE_URL + "GetUserStats";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        RemoteWebService.CreateAsyncRequest(url, stream, callback,false);
    }
    public void CommitUnitCollection(byte[] data, System.Action<bool, SharedConsts.ServerResponseCodes> callback)
    {

        string url = BASE_URL + "CommitUnitCollection";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // Like every argument, the array first goes through Spark.Serialize and is then written
        // after a 4-byte length prefix.
        byte[] buffer = Spark.Serialize(data);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                // Stays false when no bytes come back, so a false result alone does not separate a
                // refused commit from a failed request; the status code must be checked too.
                bool response = false;
                if (bytes != null) response = Spark.Deserialize<bool>(bytes);
                callback(response, status);
            }
        },false);
    }
    public void CommitUserStats(byte[] data, System.Action<bool, SharedConsts.ServerResponseCodes> callback)
    {

        string url = BASE_URL + "CommitUserStats";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        byte[] buffer = Spark.Serialize(data);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                bool response = false;
                if (bytes != null) response = Spark.Deserialize<bool>(bytes);
                callback(response, status);
            }
        },false);
    }
}
