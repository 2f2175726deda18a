/*
 * Fetches the client configuration from the remote ClientConfigService through one shared, lazily
 * created proxy instance.
 */
using gmtool;
using System.IO;
using SharedTypes;

public class ClientConfigServiceProxy
{
    private static ClientConfigServiceProxy _instance = null;

    private string BASE_URL
    {
        get
        {
            return RemoteWebServerConfig.BaseUrl + "ClientConfigService/";
        }
    }

    public static ClientConfigServiceProxy remoteInstance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ClientConfigServiceProxy();
            }

            return _instance;

        }
    }
    public void GetClientConfig(System.Action<ClientConfig,SharedConsts.ServerResponseCodes> callback) {

        string url = BASE_URL+"GetClientConfig";
        // The body stays empty because GetClientConfig sends no arguments. The reply is
        // deserialized into ClientConfig, or left null when no bytes arrive, and handed to the
        // callback with the status code.
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if(callback != null){
                ClientConfig response = null;
                if(bytes != null) response = Spark.Deserialize<ClientConfig>(bytes);
                callback(response,status);
            }
        }, false);
    }
}
