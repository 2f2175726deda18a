/*
 * Uploads a crash or debug report to the remote CrashReportsService. ProcessCrashData packs twelve
 * values into one binary body and sends it: device details, logs, game state, binary attachments
 * and version strings. The callback receives only the server status code.
 */
using System.IO;
using SharedTypes;

public class CrashReportsServiceProxy
{
    private static CrashReportsServiceProxy _instance = null;

    private string BASE_URL
    {
        get
        {
            return RemoteWebServerConfig.BaseUrl + "CrashReportsService/";
        }
    }

    public static CrashReportsServiceProxy remoteInstance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new CrashReportsServiceProxy();
            }

            return _instance;

        }
    }
    public void ProcessCrashData(string deviceName, string deviceModel, string devUdid, string fullLog, string crashCallStack, string gameState, byte[] data, bool justDebug, string client_ver, string client_ver_num, byte[] saveFile, byte[] armyFile, System.Action<SharedConsts.ServerResponseCodes> callback)
    {

        string url = BASE_URL + "ProcessCrashData";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // Each field is written as a 4-byte length and then its Spark-serialized bytes. The twelve
        // blocks follow parameter order, so adding, removing or reordering one shifts the position
        // of every field after it in the body.
        byte[] buffer = Spark.Serialize(deviceName);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(deviceModel);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(devUdid);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(fullLog);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(crashCallStack);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(gameState);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(data);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(justDebug);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(client_ver);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(client_ver_num);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(saveFile);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(armyFile);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        // No result payload is decoded here, so the caller's callback is passed straight through
        // and only the status code reaches it.
        RemoteWebService.CreateAsyncRequest(url, stream, callback, false);
    }
}
