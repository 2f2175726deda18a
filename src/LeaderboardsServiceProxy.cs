/*
 * Reads leaderboard data from the remote LeaderboardsService: paged local and global record lists,
 * the friends list, and league data with a revision check. The paged calls send skip and then
 * count as two length-prefixed fields, while the other getters send an empty body. Each reply is
 * deserialized into the method's result type inside a wrapper callback, which gives null, or false
 * for the revision check, when no bytes arrive and forwards the status code with it.
 */
using System.Collections.Generic;
using System.IO;
using SharedTypes;

public class LeaderboardsServiceProxy
{
    private static LeaderboardsServiceProxy _instance = null;

    private string BASE_URL
    {
        get
        {
            return RemoteWebServerConfig.BaseUrl + "LeaderboardsService/";
        }
    }

    public static LeaderboardsServiceProxy remoteInstance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LeaderboardsServiceProxy();
            }

            return _instance;

        }
    }
    public void GetLocalRecords(int skip, int count, System.Action<List<LeaderboardRecord>, SharedConsts.ServerResponseCodes> callback) {

        string url = BASE_URL + "GetLocalRecords";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // Skip is written first and count second. The body carries only positions, not field
        // names, so swapping these two blocks would swap the values as they are read back.
        byte[] buffer = Spark.Serialize(skip);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(count);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                // A null list means no bytes arrived, which differs from an empty list produced by
                // deserialization; check the status before treating null as no records.
                List<LeaderboardRecord> response = null;
                if (bytes != null) response = Spark.Deserialize<List<LeaderboardRecord>>(bytes);
                callback(response, status);
            }
        }, false);
    }
    public void GetGlobalRecords(int skip, int count, System.Action<List<LeaderboardRecord>, SharedConsts.ServerResponseCodes> callback) {

        string url = BASE_URL + "GetGlobalRecords";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // Same framing as GetLocalRecords; only the endpoint differs.
        byte[] buffer = Spark.Serialize(skip);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        buffer = Spark.Serialize(count);
        stream.Write(buffer.Length);
        stream.Write(buffer);

        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                List<LeaderboardRecord> response = null;
                if (bytes != null) response = Spark.Deserialize<List<LeaderboardRecord>>(bytes);
                callback(response, status);
            }
        }, false);
    }
    public void GetFriendRecords(System.Action<List<LeaderboardRecord>, SharedConsts.ServerResponseCodes> callback) {

        string url = BASE_URL + "GetFriendRecords";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // No arguments are sent, so nothing in this request body selects which friends are
        // included.
        RemoteWebService.CreateAsyncRequest(url, stream, (bytes, status) => {
            if (callback != null)
            {
                List<LeaderboardRecord> response = null;
                if (bytes != null) response = Spark.Deserialize<List<LeaderboardRecord>>(bytes);
                callback(response, status);
            }
        }, false);
    }
    public void ValidateLeagueDataRevision(int revision, System.Action<bool,SharedConsts.ServerResponseCodes> callback) {

        string url = BASE_URL+"ValidateLeagueDataRevision";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        // The body's single field is the revision as a length-prefixed serialized int. The bool
        // reply stays false when no bytes arrive.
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
    public void GetLeagueData(System.Action<LeagueData, SharedConsts.ServerResponseCodes> callback) {

        string url = BASE_URL+"GetLeagueData";
        var stream = new System.IO.BinaryWriter(new MemoryStream());

        RemoteWebService.CreateAsyncRequest(url,stream, (bytes, status) => {
            if(callback != null){
                LeagueData response = null;
                if(bytes != null) response = Spark.Deserialize<LeagueData>(bytes);
                callback(response,status);
            }
        }, false);
    }
}
