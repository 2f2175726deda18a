/*
 * Client-side calls to the remote AuthService endpoints. Each method builds a URL from the
 * configured base address and packs its arguments into an in-memory binary body, then hands both
 * to RemoteWebService.CreateAsyncRequest. Every argument is written in parameter order as a 4-byte
 * length followed by its Spark-serialized bytes. The reply arrives through the callback: its raw
 * bytes are deserialized into the method's result type, or the result is left null when no bytes
 * came back, and it is passed on with the server status code. One lazily created instance is
 * shared through remoteInstance.
 */
using System.IO;
using SharedTypes;

public class AuthServiceProxy
{
    private static AuthServiceProxy _instance = null;

    private string BASE_URL
    {
        get
        {
            return RemoteWebServerConfig.BaseUrl + "AuthService/";
        }
    }

    public static AuthServiceProxy remoteInstance
    {
        get
        {
            // Created on first access and reused for every later call.
            if (_instance == null)
            {
                _instance = new AuthServiceProxy();
            }

            return _instance;

        }
    }
    public void Reg(string socialNetworkPrefix, string socialNetworkId, string socialNetworkName, string avatar, bool restart, System.Action<PlayerKey, SharedConsts.ServerResponseCodes> callback)
    {

        string url = BASE_URL + "Reg";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // The length goes first because BinaryWriter.Write(byte[]) writes the bytes without their
        // size. The prefix is what lets the body be split back into fields, so these five blocks
        // must stay in parameter order.
        byte[] buffer = Spark.Serialize(socialNetworkPrefix);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(socialNetworkId);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(socialNetworkName);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(avatar);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(restart);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        // The null check sits inside the handler, so a caller may pass a null callback and the
        // reply is then dropped without being deserialized. A null byte array still reaches the
        // callback, as a null PlayerKey together with the status.
        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                PlayerKey response = null;
                if (bytes != null) response = Spark.Deserialize<PlayerKey>(bytes);
                callback(response, status);
            }
        }, true);
    }
    public void GetMergedKeys(uint clientId, System.Action<PlayerKey, SharedConsts.ServerResponseCodes> callback)
    {

        string url = BASE_URL + "GetMergedKeys";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        byte[] buffer = Spark.Serialize(clientId);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                PlayerKey response = null;
                if (bytes != null) response = Spark.Deserialize<PlayerKey>(bytes);
                callback(response, status);
            }
        }, true);
    }
    public void AuthRequest(uint clientId, System.Action<AuthResponse, SharedConsts.ServerResponseCodes> callback)
    {

        string url = BASE_URL + "AuthRequest";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        byte[] buffer = Spark.Serialize(clientId);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                AuthResponse response = null;
                if (bytes != null) response = Spark.Deserialize<AuthResponse>(bytes);
                callback(response, status);
            }
        }, true);
    }
    public void AuthChallangeResponse(uint clientId, byte[] resp, System.Action<SessionData, SharedConsts.ServerResponseCodes> callback)
    {

        string url = BASE_URL + "AuthChallangeResponse";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        byte[] buffer = Spark.Serialize(clientId);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(resp);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                SessionData response = null;
                if (bytes != null) response = Spark.Deserialize<SessionData>(bytes);
                callback(response, status);
            }
        }, true);
    }
}
