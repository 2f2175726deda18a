/*
 * Calls the remote GameCoefficientsService. Two methods download data, GameCoefficients and
 * GameCoefficientsHolder, with an empty request body. Two send revision information, either a bare
 * int or a RevisionData object, and get a bool back. All four wrap the callback so the reply bytes
 * are deserialized into the expected type, giving null or false when no bytes arrive, and each
 * passes the server status code along.
 */
using System.IO;
using SharedTypes;

public class GameCoefficientsServiceProxy
{
    private static GameCoefficientsServiceProxy _instance = null;

    private string BASE_URL
    {
        get
        {
            return RemoteWebServerConfig.BaseUrl + "GameCoefficientsService/";
        }
    }

    public static GameCoefficientsServiceProxy remoteInstance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameCoefficientsServiceProxy();
            }

            return _instance;

        }
    }
    public void GetGameCoefficients(System.Action<GameCoefficients,SharedConsts.ServerResponseCodes> callback) {

        string url = BASE_URL+"GetGameCoefficients";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        RemoteWebService.CreateAsyncRequest(url,stream, (bytes, status) => {
            if(callback != null){
                GameCoefficients response = null;
                if(bytes != null) response = Spark.Deserialize<GameCoefficients>(bytes);
                callback(response,status);
            }
        }, false);
    }
    public void ValidateGameCoefficientsRevision(int revision, System.Action<bool,SharedConsts.ServerResponseCodes> callback) {

        string url = BASE_URL+"ValidateGameCoefficientsRevision";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // The body holds one field: the 4-byte length of the serialized revision, followed by
        // those bytes.
        byte[] buffer = Spark.Serialize(revision);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        RemoteWebService.CreateAsyncRequest(url,stream, (bytes, status) => {
            if(callback != null){
                bool response = false;
                if (bytes != null) response = Spark.Deserialize<bool>(bytes);
                callback(response,status);
            }
        }, false);
    }
    public void ValidateGameCoefficients(RevisionData revisionData, System.Action<bool,SharedConsts.ServerResponseCodes> callback) {

        string url = BASE_URL+"ValidateGameCoefficients";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // The whole RevisionData object is serialized as a single field, so its contents travel in
        // Spark's encoding rather than as separate length-prefixed fields like multi-argument
        // calls.
        byte[] buffer = Spark.Serialize(revisionData);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        RemoteWebService.CreateAsyncRequest(url,stream, (bytes, status) => {
            if(callback != null){
                bool response = false;
                if (bytes != null) response = Spark.Deserialize<bool>(bytes);
                callback(response,status);
            }
        }, false);
    }
   public void GetGameCoefficientsHolder (System.Action<GameCoefficientsHolder,SharedConsts.ServerResponseCodes> callback) {

        string url = BASE_URL+"GetGameCoefficientsHolder";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // Same pattern as GetGameCoefficients, but for the holder type. When no callback is given,
        // no deserialization happens at all.
        RemoteWebService.CreateAsyncRequest(url,stream, (bytes, status) => {
            if(callback != null){
                GameCoefficientsHolder response = null;
                if(bytes != null) response = Spark.Deserialize<GameCoefficientsHolder>(bytes);
                callback(response,status);
            }
        }, false);
    }
}
