/*
 * Client-side proxy for a remote PvPManager web service. Each public method builds a URL from the
 * shared base, writes its arguments into an in-memory BinaryWriter as length-prefixed serialized
 * blobs, and hands the writer to RemoteWebService.CreateAsyncRequest. Replies arrive
 * asynchronously. Methods that return a value wrap the caller's callback in a lambda that
 * deserializes the returned bytes with Spark, falling back to null or 0 when no bytes come back,
 * while status-only methods pass the callback straight through. The class keeps no per-call state,
 * and remoteInstance lazily creates one shared instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using SharedTypes;
using static SharedConsts;


/// <summary>
/// Its only field is the static cache, so calls on any instance behave alike.
/// </summary>
public class PvPManagerProxy
{
    /// <summary>
    /// Backing field for remoteInstance, which stays null until the first access.
    /// </summary>
    private static PvPManagerProxy _instance;

    /// <summary>
    /// This is recomputed on every access, so a change to RemoteWebServerConfig.BaseUrl takes
    /// effect on the next call. Each method appends its own name, e.g. BaseUrl + "PvPManager/" +
    /// "GetString".
    /// </summary>
    private string BASE_URL
    {
        get
        {
            return RemoteWebServerConfig.BaseUrl+"PvPManager/";
        }
    }

    /// <summary>
    /// The first read creates the instance, and every later read returns the same object.
    /// </summary>
    public static PvPManagerProxy remoteInstance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new PvPManagerProxy();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Sends an empty body and passes callback straight to CreateAsyncRequest, so the caller
    /// receives only the response status.
    /// </summary>
    public void JustDoSomethingSynced(Action<ServerResponseCodes> callback)
    {
        string url = BASE_URL + "JustDoSomethingSynced";

        // There are no arguments, so nothing is written before the writer is handed over.
        var memoryStream = new MemoryStream();
        var inputStream = new BinaryWriter(memoryStream);

        RemoteWebService.CreateAsyncRequest(url, inputStream, callback, false);
    }
    
    /// <summary>
    /// Wraps the callback so the reply bytes are deserialized to a string before the caller sees
    /// them.
    /// </summary>
    public void GetString(Action<string, ServerResponseCodes> callback)
    {
        string url = BASE_URL + "GetString";

        var memoryStream = new MemoryStream();
        var inputStream = new BinaryWriter(memoryStream);

        RemoteWebService.CreateAsyncRequest(url, inputStream, (bytes, status) =>
        {
            // With a null callback the reply is dropped without being deserialized.
            if (callback != null)
            {
                string value = null;
                // Without reply bytes the caller gets null together with the status, so check the
                // status before trusting the value.
                if (bytes != null)
                {
                    value = Spark.Deserialize<string>(bytes);
                }
                callback(value, status);
            }
        }, false);
    }

    /// <summary>
    /// Same pattern as GetString but for an int. No bytes yields 0, which can only be told apart
    /// from a real zero by the status.
    /// </summary>
    public void GetSomeIntAsync(Action<int, ServerResponseCodes> callback)
    {
        string url = BASE_URL + "GetSomeIntAsync";

        var memoryStream = new MemoryStream();
        var inputStream = new BinaryWriter(memoryStream);

        RemoteWebService.CreateAsyncRequest(url, inputStream, (bytes, status) =>
        {
            if (callback != null)
            {
                int value = 0;
                if (bytes != null)
                {
                    value = Spark.Deserialize<int>(bytes);
                }
                callback(value, status);
            }
        }, false);
    }

    /// <summary>
    /// Arguments go out in the order a, b, c, each as an int length followed by Spark's bytes, and
    /// the receiving side must read them in that same order.
    /// </summary>
    public void ThreeParam(int a,int b,int c, Action<int, ServerResponseCodes> callback)
    {
        string url = BASE_URL + "ThreeParam";

        var memoryStream = new MemoryStream();
        var inputStream = new BinaryWriter(memoryStream);

        // For a Spark payload of n bytes the writer emits a 4-byte little-endian length n and then
        // the n bytes, so each argument costs 4 + n bytes.
        byte[] a_bytes = Spark.Serialize(a);
        inputStream.Write(a_bytes.Length);
        inputStream.Write(a_bytes);
        byte[] b_bytes = Spark.Serialize(b);
        inputStream.Write(b_bytes.Length);
        inputStream.Write(b_bytes);
        byte[] c_bytes = Spark.Serialize(c);
        inputStream.Write(c_bytes.Length);
        inputStream.Write(c_bytes);

        RemoteWebService.CreateAsyncRequest(url, inputStream, (bytes, status) =>
        {
            if (callback != null)
            {
                int value = 0;
                if (bytes != null)
                {
                    value = Spark.Deserialize<int>(bytes);
                }
                callback(value, status);
            }
        }, false);
    }

    /// <summary>
    /// Sends one id argument and reports only the status, like JustDoSomethingSynced.
    /// </summary>
    public void PushSomeInfo(int id, Action<ServerResponseCodes> callback)
    {
        string url = BASE_URL + "PushSomeInfo";

        var memoryStream = new MemoryStream();
        var inputStream = new BinaryWriter(memoryStream);

        byte[] id_bytes = Spark.Serialize(id);
        inputStream.Write(id_bytes.Length);
        inputStream.Write(id_bytes);

        RemoteWebService.CreateAsyncRequest(url, inputStream, callback, false);
    }

    /// <summary>
    /// Serializes playerEffect and deserializes the reply as a PlayerIsCapturedEventMessage, which
    /// is null when no bytes come back.
    /// </summary>
    public void onSpawnBossInvader(int playerEffect, Action<PlayerIsCapturedEventMessage, ServerResponseCodes> callback)
    {
        string url = BASE_URL + "onSpawnBossInvader";

        var memoryStream = new MemoryStream();
        var inputStream = new BinaryWriter(memoryStream);

        byte[] playerEffect_bytes = Spark.Serialize(playerEffect);
        inputStream.Write(playerEffect_bytes.Length);
        inputStream.Write(playerEffect_bytes);

        RemoteWebService.CreateAsyncRequest(url, inputStream, (bytes, status) =>
        {
            if (callback != null)
            {
                PlayerIsCapturedEventMessage value = null;
                if (bytes != null)
                {
                    value = Spark.Deserialize<PlayerIsCapturedEventMessage>(bytes);
                }
                callback(value, status);
            }
        }, false);
    }

    /// <summary>
    /// Writes two ints, currentPickEndTime then enemyListRevision, in that order. The reply is a
    /// PvPArenaPlayerInfo, or null.
    /// </summary>
    public void onGetPvPArenaInfo(int currentPickEndTime, int enemyListRevision, Action<PvPArenaPlayerInfo, ServerResponseCodes> callback)
    {
        string url = BASE_URL + "onGetPvPArenaInfo";

        var memoryStream = new MemoryStream();
        var inputStream = new BinaryWriter(memoryStream);

        byte[] currentPickEndTime_bytes = Spark.Serialize(currentPickEndTime);
        inputStream.Write(currentPickEndTime_bytes.Length);
        inputStream.Write(currentPickEndTime_bytes);
        byte[] enemyListRevision_bytes = Spark.Serialize(enemyListRevision);
        inputStream.Write(enemyListRevision_bytes.Length);
        inputStream.Write(enemyListRevision_bytes);

        RemoteWebService.CreateAsyncRequest(url, inputStream, (bytes, status) =>
        {
            if (callback != null)
            {
                PvPArenaPlayerInfo value = null;
                if (bytes != null)
                {
                    value = Spark.Deserialize<PvPArenaPlayerInfo>(bytes);
                }
                callback(value, status);
            }
        }, false);
    }

    /// <summary>
    /// Writes four arguments in signature order. The enum and the bool go through Spark.Serialize
    /// like the ints, each with its own length prefix.
    /// </summary>
    public void onSearchEnemyForAsyncPvp(int missionId, PvPIntervalType intervalType, int streak, bool realPlayerOnly, Action<ArmyDescription, ServerResponseCodes> callback)
    {
        string url = BASE_URL + "onSearchEnemyForAsyncPvp";

        var memoryStream = new MemoryStream();
        var inputStream = new BinaryWriter(memoryStream);

        byte[] missionId_bytes = Spark.Serialize(missionId);
        inputStream.Write(missionId_bytes.Length);
        inputStream.Write(missionId_bytes);
        byte[] intervalType_bytes = Spark.Serialize(intervalType);
        inputStream.Write(intervalType_bytes.Length);
        inputStream.Write(intervalType_bytes);
        byte[] streak_bytes = Spark.Serialize(streak);
        inputStream.Write(streak_bytes.Length);
        inputStream.Write(streak_bytes);
        byte[] realPlayerOnly_bytes = Spark.Serialize(realPlayerOnly);
        inputStream.Write(realPlayerOnly_bytes.Length);
        inputStream.Write(realPlayerOnly_bytes);

        RemoteWebService.CreateAsyncRequest(url, inputStream, (bytes, status) =>
        {
            if (callback != null)
            {
                ArmyDescription value = null;
                if (bytes != null)
                {
                    value = Spark.Deserialize<ArmyDescription>(bytes);
                }
                callback(value, status);
            }
        }, false);
    }

    /// <summary>
    /// Writes five arguments in signature order. The reply list is null, not empty, when no bytes
    /// arrive, so callers must handle null separately from an empty list.
    /// </summary>
    public void GetSetForApvp(int missionId, int rounds, int maxArmiesPerStep, int locationTier, bool realPlayerOnly, Action<List<ArmyDescription>, ServerResponseCodes> callback)
    {
        string url = BASE_URL + "GetSetForApvp";

        var memoryStream = new MemoryStream();
        var inputStream = new BinaryWriter(memoryStream);

        byte[] missionId_bytes = Spark.Serialize(missionId);
        inputStream.Write(missionId_bytes.Length);
        inputStream.Write(missionId_bytes);
        byte[] rounds_bytes = Spark.Serialize(rounds);
        inputStream.Write(rounds_bytes.Length);
        inputStream.Write(rounds_bytes);
        byte[] maxArmiesPerStep_bytes = Spark.Serialize(maxArmiesPerStep);
        inputStream.Write(maxArmiesPerStep_bytes.Length);
        inputStream.Write(maxArmiesPerStep_bytes);
        byte[] locationTier_bytes = Spark.Serialize(locationTier);
        inputStream.Write(locationTier_bytes.Length);
        inputStream.Write(locationTier_bytes);
        byte[] realPlayerOnly_bytes = Spark.Serialize(realPlayerOnly);
        inputStream.Write(realPlayerOnly_bytes.Length);
        inputStream.Write(realPlayerOnly_bytes);

        RemoteWebService.CreateAsyncRequest(url, inputStream, (bytes, status) =>
        {
            if (callback != null)
            {
                List<ArmyDescription> value = null;
                if (bytes != null)
                {
                    value = Spark.Deserialize<List<ArmyDescription>>(bytes);
                }
                callback(value, status);
            }
        }, false);
    }

    /// <summary>
    /// Takes only missionId and returns the same list type as GetSetForApvp, with the same rule of
    /// null when no bytes arrive.
    /// </summary>
    public void GetStreamedSetForApvp(int missionId, Action<List<ArmyDescription>, ServerResponseCodes> callback)
    {
        string url = BASE_URL + "GetStreamedSetForApvp";

        var memoryStream = new MemoryStream();
        var inputStream = new BinaryWriter(memoryStream);

        byte[] missionId_bytes = Spark.Serialize(missionId);
        inputStream.Write(missionId_bytes.Length);
        inputStream.Write(missionId_bytes);

        RemoteWebService.CreateAsyncRequest(url, inputStream, (bytes, status) =>
        {
            if (callback != null)
            {
                List<ArmyDescription> value = null;
                if (bytes != null)
                {
                    value = Spark.Deserialize<List<ArmyDescription>>(bytes);
                }
                callback(value, status);
            }
        }, false);
    }

}
