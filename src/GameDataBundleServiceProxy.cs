/*
 * Requests the game data bundle descriptor from the remote GameDataBundleService and returns it as
 * AssetBundleData.
 */
using System.IO;
using SharedTypes;

public class GameDataBundleServiceProxy
{
    private static GameDataBundleServiceProxy _instance = null;

    private string BASE_URL
    {
        get
        {
            return RemoteWebServerConfig.BaseUrl + "GameDataBundleService/";
        }
    }

    public static GameDataBundleServiceProxy remoteInstance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameDataBundleServiceProxy();
            }

            return _instance;

        }
    }
    public void getGameDataBundleDescriptor(System.Action<AssetBundleData,SharedConsts.ServerResponseCodes> callback) {

        string url = BASE_URL+"getGameDataBundleDescriptor";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // Passes true as the last argument of CreateAsyncRequest, like the AuthService calls,
        // whereas the other data proxies pass false. The descriptor is null when no bytes arrive.
        RemoteWebService.CreateAsyncRequest(url,stream, (bytes, status) => {
            if(callback != null){
                AssetBundleData response = null;
                if(bytes != null) response = Spark.Deserialize<AssetBundleData>(bytes);
                callback(response,status);
            }
        }, true);
    }
}
