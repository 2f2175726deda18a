/*
 * Sends binary requests to the game server and turns replies into status codes for callbacks. Each
 * request gets a trailer of session id, client id, server version and bundle version, then runs as
 * a coroutine until done and is queued. One coroutine drains that queue each frame: it parses the
 * code, reacts to it (backup server, session, version and maintenance handlers, online state after
 * failed pings) and calls back. With streamed players on, a second coroutine fetches army sets for
 * the current and upcoming missions and caches them in a file.
 */
using Veltelix.Common;
using Logic;
using SharedTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

public class RemoteWebService : MonoBehaviour
{
	#region Constants
	public const bool WEB_REQUEST_LOGS = false;
	/// <summary>
	/// After this many consecutive HostUnreachable results the client goes offline and the base URL
	/// is reset.
	/// </summary>
	private const int MAX_PING_FAIL_STREAK = 5;
	#endregion

	#region Stream
	private int _streamForwardOffset = 0;
	/// <summary>
	/// GetMissionsForward loops while this count is &gt;= 0, so it visits up to six missions: the
	/// current one plus five following main missions.
	/// </summary>
	private const int STREAM_FORWARD_COUNT = 5;
	private bool ENABLE_STREAM_LOGS = false;

	private const int STREAM_INTERVAL_PERIOD_SECONDS = 15;

	/// <summary>
	/// Chunks older than this are downloaded again; a chunk with no entry has a default timestamp
	/// and always counts as expired.
	/// </summary>
	private const int STREAM_CHUNK_DURATION_MINUTES = 30;

	/// <summary>
	/// Mission id of the single download in flight; 0 means none is running.
	/// </summary>
	private int _streamChunkLockMissionId = 0;

	/// <summary>
	/// Set while a background save is queued or writing; save calls in that time return without
	/// writing.
	/// </summary>
	private bool _pendingSaveArmies;

	/// <summary>
	/// Serialized with Spark to FullDataPath and replaced as a whole by LoadArmies.
	/// </summary>
	[Spark.Member(1)]
	/// <summary>
	/// missionId->(creationTime + Players)
	/// </summary>
	private static Dictionary<int, StreamedArmyChunkForMission> _streamedArmies =
			new Dictionary<int, StreamedArmyChunkForMission>();

	private static readonly string FullDataPath =
		string.Format("{0}/{1}", Application.temporaryCachePath, "streamdata.bin");

	class StreamedArmyChunkForMission
	{
		[Spark.Member(1)]
		public DateTime timestamp;

		[Spark.Member(2)]
		public List<ArmyDescription> armies;
	}

	#endregion

	#region Variables

	private static double _startTime = 0;
	private static RemoteWebService instance = null;
	private static bool s_isOnline = false;
	private static float s_isOnlineTime = 0f;
	/// <summary>
	/// Consecutive HostUnreachable count, capped at MAX_PING_FAIL_STREAK.
	/// </summary>
	private static int m_ping_fail_counter = 0;
	#endregion

	#region Properties
	public static bool IsOnline
	{
		get { return s_isOnline; }
		// The time is stamped only on an actual change, so IsOnlineTime gives seconds since the
		// last flip rather than since the last assignment.
		private set
		{
			if (s_isOnline != value)
				s_isOnlineTime = Time.realtimeSinceStartup;
			s_isOnline = value;
		}
	}
	/// <summary>
	/// Keeps a burst of maintenance replies from opening the box more than once; the first reply
	/// with another code clears it.
	/// </summary>
	static bool MaintenanceInfoShown { get; set; }
	public static float IsOnlineTime { get { return Time.realtimeSinceStartup - s_isOnlineTime; } }

	#endregion

	#region Web request&responses
	public class EtherClass
	{
		public string Name { get; set; }
		public int id { get; set; }
	}

	/// <summary>
	/// Per-request state. The public overloads set exactly one of the two callbacks, and
	/// serverAddress records the base URL at creation for the LowerVersion check.
	/// </summary>
	private class WebRequestData
	{
		public string url;
		public string serverAddress;
		public Action<SharedConsts.ServerResponseCodes> voidCallback;
		public Action<byte[], SharedConsts.ServerResponseCodes> dataCallback;
		public Type returnType;

		public byte[] body;
		public int length;
		public long paramLength;
		public bool ignoreSession;
		public string sessionId;
	}

	private class WebResponseData
	{
		public WebRequestData request;
		public UnityWebResponse response;
	}


	private static int m_requestsCount = 0;
	/// <summary>
	/// Filled by request coroutines and drained in order by ServiceWebResponses.
	/// </summary>
	private static Queue<WebResponseData> _responseQueue = new Queue<WebResponseData>();
	#endregion

	public void StartService()
	{
		IsOnline = false;
		StartCoroutine(ServiceWebResponses());
		if (LocalApvpPool.UseStreamedPlayers)
		{
			StartCoroutine(ServiceStreamingPlayers());
		}
	}

	public static void CreateAsyncRequest(string url, BinaryWriter bw, Action<SharedConsts.ServerResponseCodes> callback, bool ignoreSession = false)
	{
		WebRequestData wr = new WebRequestData();
		wr.url = url;
		wr.voidCallback = callback;
		wr.dataCallback = null;
		wr.ignoreSession = ignoreSession;
		wr.serverAddress = RemoteWebServerConfig.BaseUrl;

		CreateAsyncRequest(wr, bw);
	}

	public static void CreateAsyncRequest(string url, BinaryWriter bw, Action<byte[], SharedConsts.ServerResponseCodes> callback, bool ignoreSession = false)
	{
		WebRequestData wr = new WebRequestData();
		wr.url = url;
		wr.voidCallback = null;
		wr.dataCallback = callback;
		wr.ignoreSession = ignoreSession;
		wr.serverAddress = RemoteWebServerConfig.BaseUrl;
		CreateAsyncRequest(wr, bw);
	}

	/// <summary>
	/// bw must wrap a MemoryStream that already holds the parameters. paramLength is measured
	/// before the trailer is appended and is sent as x-DL.
	/// </summary>
	private static void CreateAsyncRequest(WebRequestData wr, BinaryWriter bw)
	{
		wr.paramLength = bw.BaseStream.Length;
		// With an invalid session while online, the request is not sent and the callback gets
		// InvalidSessionId at once. While offline, requests are sent even without a valid session.
		if (!GameCore.Session.IsValid && !wr.ignoreSession && IsOnline)
		{
			if (wr.voidCallback != null || wr.dataCallback != null)
			{
				try
				{
					if (wr.dataCallback != null)
					{
						wr.dataCallback(null, SharedConsts.ServerResponseCodes.InvalidSessionId);
					}
					else
						wr.voidCallback(SharedConsts.ServerResponseCodes.InvalidSessionId);
					Debug.Log("Request: " + wr.url + " skpped due to invalid session");
				}
				catch (Exception e)
				{
					Debug.LogError("Exception : " + e);
					Debug.LogError("Remote Webcall Crash: " + wr.url + ", invalid session");
				}
			}
			return;
		}

		wr.sessionId = GameCore.Session.SessionId;
		bw.Write(wr.sessionId);
		uint clientId = GameCore.clientId;
		bw.Write(clientId);
		bw.Write(VersionNumber.ServerVersionString);
		// Sends the newer of the cached and built-in bundle versions; for example, cached 12 and
		// built-in 10 sends 12.
		bw.Write(Mathf.Max(LocalData.Instance.CachedGameDataBundleVersion, VersionNumber.BundlesVersion));

		var stream = bw.BaseStream as MemoryStream;

		// GetBuffer returns the whole backing array, which can be longer than the data, so the
		// real length is kept alongside it.
		wr.body = stream.GetBuffer();
		wr.length = (int)stream.Length;

		// Runs on the instance stored in Awake, so Awake must have run first.
		instance.StartCoroutine(ServiceWebRequest(wr));

		++m_requestsCount;
		if (!Testing.BotControl.BotEnabled)
		{
		}
		else
		{
			Debug.Log("Request: " + wr.url + " Session.IsValid = " + GameCore.Session.IsValid + " was called");
		}
	}

	private static IEnumerator ServiceWebRequest(WebRequestData request)
	{
		UnityWebRequest newRequest = new UnityWebRequest(request.url);
		newRequest.body = request.body;
		newRequest.length = request.length;
		newRequest.headers["x-DL"] = request.paramLength.ToString();

		// x-DI carries a hash of the body for session requests, or is empty when the session is
		// ignored.
		if (!request.ignoreSession)
			newRequest.headers["x-DI"] = Convert.ToBase64String(Integrity.SessionHash.calculateHash(request.body, request.length));
		else
			newRequest.headers["x-DI"] = string.Empty;

		UnityWebResponse response = new UnityWebResponse(newRequest);

		while (!response.isDone)
		{
			yield return null;
		}

		// Replies are only queued here, so every callback runs from the single pump coroutine.
		_responseQueue.Enqueue(new WebResponseData { request = request, response = response });

		if (!Testing.BotControl.BotEnabled)
		{
		}
		else
		{
			Debug.Log("Request: " + request.url + " got response and queued it for proper handling.\nQueue size: " + _responseQueue.Count);
		}
	}

	private IEnumerator ServiceWebResponses()
	{
		MaintenanceInfoShown = false;
		while (true)
		{
			while (_responseQueue.Count > 0)
			{
				var curResponseData = _responseQueue.Dequeue();
				UnityWebResponse response = curResponseData.response;
				WebRequestData request = curResponseData.request;

				SharedConsts.ServerResponseCodes status = ParseServerCodeResponse(response, request);

				status = HandleServerResponseCode(curResponseData, status);

				CallBack(response, request, status);
			}
			yield return null;
		}
	}

	private static SharedConsts.ServerResponseCodes ParseServerCodeResponse(UnityWebResponse response,
		WebRequestData request)
	{
		// A transport error, a non-200 status or a missing x-SRC header all yield HostUnreachable.
		SharedConsts.ServerResponseCodes responseCode = SharedConsts.ServerResponseCodes.HostUnreachable;
		if ((response.error != null) || (response.statusCode != 200))
		{
			Debug.LogWarning(request.url + " : " + response.error);
		}
		else if ((response.headers != null) && (response.headers["x-SRC"] != null))
		{
			responseCode = (SharedConsts.ServerResponseCodes)(Int32.Parse(response.headers["x-SRC"].ToString()));
		}
		if (!Testing.BotControl.BotEnabled)
		{
		}
		else
		{
			Debug.Log("Request: " + request.url + " got response: " + responseCode);
		}

		return responseCode;
	}

	private static void CallBack(UnityWebResponse response, WebRequestData request, SharedConsts.ServerResponseCodes firstResponse)
	{
		if (request.voidCallback != null || request.dataCallback != null)
		{
			try
			{
				if (request.dataCallback != null)
				{
					if (firstResponse == SharedConsts.ServerResponseCodes.OK)
					{
						// Only OK data replies on a valid session are checked. The server's x-DI
						// hash must match a hash of the received bytes, otherwise the code becomes
						// DataCorruption.
						if (GameCore.Session.IsValid && !request.ignoreSession)
						{
							byte[] hashFromServer = Convert.FromBase64String(response.headers["x-DI"].ToString());
							byte[] clientHash = Integrity.SessionHash.calculateHash(response.bytes);
							if (!Integrity.cmpHash(hashFromServer, clientHash))
							{
								firstResponse = SharedConsts.ServerResponseCodes.DataCorruption;
								Debug.LogError("Data corruption on server side happend during this request " + request.url);
								Debug.LogError("Hash from server: " + response.headers["x-DI"].ToString() + "\nHash on client: " + Convert.ToBase64String(clientHash));
							}
						}
					}
					// Bytes are passed only for OK and Banned; every other code gives null.
					request.dataCallback(
						firstResponse == SharedConsts.ServerResponseCodes.OK ||
						firstResponse == SharedConsts.ServerResponseCodes.Banned ? response.bytes : null,
						firstResponse);
				}
				else
					request.voidCallback(firstResponse);
			}
			catch (Exception e)
			{
				Debug.LogError("Exception : " + e);
				Debug.LogError("Remote Webcall Crash: " + request.url + ",response: " + response.text);
			}
		}
	}

	/// <summary>
	/// Acts on one reply's status; the returned code, possibly changed, is what the callback
	/// receives.
	/// </summary>
	private SharedConsts.ServerResponseCodes HandleServerResponseCode(
		WebResponseData curResponseData, SharedConsts.ServerResponseCodes status)
	{
		string addrBackup;

		if (status == SharedConsts.ServerResponseCodes.LowerVersion)
		{
			// If NeedBackup accepts the request's address, the client switches to a backup that
			// differs from the base URL and keeps LowerVersion, which then counts as an answer in
			// the second switch. With no distinct backup the code becomes VersionMismatch.
			// Otherwise it is logged as a double rollover and treated as HostUnreachable.
			if (GameCore.BackupSrv.NeedBackup(curResponseData.request.serverAddress))
			{
				addrBackup = GameCore.BackupSrv.GetBackup();
				if (!RemoteWebServerConfig.isBaseUrl(addrBackup))
				{
					Debug.LogWarning(string.Format("Got lower version response (server version: {2}), changing server address from {0} to {1}",
						RemoteWebServerConfig.BaseUrl, addrBackup, curResponseData.response.headers["x-SV"].ToString()));

					RemoteWebServerConfig.BaseUrl = addrBackup;
				}
				else
				{
					Debug.LogWarning(string.Format("Got lower version response (server version: {0}), but don't have any backup address",
						curResponseData.response.headers["x-SV"].ToString()));

					status = SharedConsts.ServerResponseCodes.VersionMismatch;
				}
			}
			else
			{
				Debug.LogWarning(string.Format("Got lower version response (server version: {0}), but it seems to be a double rollover ({1}!={2})",
					curResponseData.response.headers["x-SV"].ToString(), curResponseData.request.serverAddress, RemoteWebServerConfig.BaseUrl));

				status = SharedConsts.ServerResponseCodes.HostUnreachable;
			}
		}

		// reset to false (to show next maintenance message) if no more maintenance messages are received
		if (MaintenanceInfoShown && status != SharedConsts.ServerResponseCodes.Maintenance)
		{
			MaintenanceInfoShown = false;
		}

		switch (status)
		{
			case SharedConsts.ServerResponseCodes.InvalidSessionId:
				// Only a reply for the current session id starts the session error handler;
				// replies from an older session are ignored.
				if (curResponseData.request.sessionId == GameCore.Session.SessionId)
				{
					StartCoroutine(SessionErrorHandler.Handle());
				}
				break;
			case SharedConsts.ServerResponseCodes.DataCorruption:
				Debug.LogError(string.Format("Data corruption on client side happend during this request {0}.",
					curResponseData.request.url));
				break;
			case SharedConsts.ServerResponseCodes.ExpiredSessionId:
				SessionSilentRestore.Restore();
				break;
			case SharedConsts.ServerResponseCodes.VersionMismatch:
			case SharedConsts.ServerResponseCodes.DataBundleLowerVersion:
				StartCoroutine(VersionMismatchHandler.Handle(status));
				break;
			case SharedConsts.ServerResponseCodes.DataBundleVersionMistmatch:
				StartCoroutine(DataBundleVersionMismatchHandler.Handle());
				break;
			case SharedConsts.ServerResponseCodes.HostUnreachable:
				// Counts consecutive failures up to 5. The fifth marks the client offline and
				// resets the base URL, and the count then stays at 5 until an address lookup
				// succeeds.
				if (m_ping_fail_counter < MAX_PING_FAIL_STREAK)
				{
					++m_ping_fail_counter;
					if (m_ping_fail_counter == MAX_PING_FAIL_STREAK)
					{
						if (IsOnline)
						{
							IsOnline = false;
							OnlineStatus.updateOnlineStatus();
							Debug.Log("Connection lost");
						}
						RemoteWebServerConfig.ResetBaseUrl();
					}
				}

				break;
			case SharedConsts.ServerResponseCodes.Maintenance:
				if (IsOnline)
				{
					IsOnline = false;
					OnlineStatus.updateOnlineStatus();
					Debug.Log("Connection lost(maintenance)");
				}

				// Session-less requests keep the Maintenance code. Others show the box once and
				// report HostUnreachable.
				if (!curResponseData.request.ignoreSession)
				{
					if (!MaintenanceInfoShown)
					{
						StartCoroutine(MaintenanceHandler.Handle());
						MaintenanceInfoShown = true;
					}
					status = SharedConsts.ServerResponseCodes.HostUnreachable;
				}
				break;
		}

		switch (status)
		{
			case SharedConsts.ServerResponseCodes.HostUnreachable:
			case SharedConsts.ServerResponseCodes.Maintenance:
				break;
			// Any other code counts as a server answer. At the cap, a fresh server address is
			// requested and the count is cleared only if that lookup returns OK.
			default:
				if (m_ping_fail_counter == MAX_PING_FAIL_STREAK)
				{
					InfoProxy.remoteInstance.GetServerAddress((string res, SharedConsts.ServerResponseCodes resStatus) =>
					{
						if (resStatus == SharedConsts.ServerResponseCodes.OK)
						{
							RemoteWebServerConfig.BaseUrl = res;
							m_ping_fail_counter = 0;
						}
						else
							Debug.Log("Failed to get server address");
					});
				}

				if (!IsOnline)
				{
					IsOnline = true;

					// At the cap the count is left for the address lookup to clear.
					if (m_ping_fail_counter < MAX_PING_FAIL_STREAK)
					{
						m_ping_fail_counter = 0;
					}

					OnlineStatus.updateOnlineStatus();
					Debug.Log("Connection success");
					StopCoroutine("OnConnectCoroutine");
					StartCoroutine(OnConnectCoroutine());
				}
				break;
		}

		return status;
	}

	/// <summary>
	/// Starts or reuses a server time request, waits for data sync to be initialised with no locks,
	/// refreshes pool armies if needed, waits up to 5 seconds for server time, then loads stats.
	/// </summary>
	private IEnumerator OnConnectCoroutine()
	{
		ServerTimeRequestTask.getCachedRequestOrCreate();
		while (!DataSync.IsInit || DataSync.IsAnyLock)
			yield return null;

		if (LocalApvpPool.NeedUpdate)
		{
			LocalApvpPool.GetArmiesFromDB();
		}

		float timeout = Time.realtimeSinceStartup + 5.0f;
		while (ServerTimeRequestTask.getCachedRequestOrCreate().state != ServerTimeRequestTask.State.Success
			&& Time.realtimeSinceStartup < timeout)
		{
			yield return null;
		}

		UserData.OnStatsLoad();

		yield break;
	}

	/// <summary>
	/// Zeroing every timestamp makes all chunks count as expired, so they are downloaded again.
	/// </summary>
	void ResetTimeStampsInEditor()
	{
		// for debug purpose
		if (Application.platform != RuntimePlatform.WindowsEditor)
			return;

		foreach (var it in _streamedArmies)
		{
			it.Value.timestamp = new DateTime(0);
		}
	}

	IEnumerator ServiceStreamingPlayers()
	{
		LoadArmies();

		ResetTimeStampsInEditor();

		while (true)
		{
			// Waits frame by frame until user stats and their working copy are loaded.
			if (DataSync.UserStats == null ||
				!DataSync.UserStats.HasWorkingCopy ||
				UserData.Stats == null)
			{
				// wait for userStats fully loaded
				yield return null; continue;
			}

			int curMissionId = UserData.Stats.CurrentMissionId;
			List<int> fwd = GetMissionsForward(curMissionId);

			foreach (int mId in fwd)
			{
				StreamedArmyChunkForMission chunk = null;
				if (!_streamedArmies.TryGetValue(mId, out chunk))
				{
					chunk = new StreamedArmyChunkForMission();
				}

				// Downloads run one at a time, so while one is in flight the other expired
				// missions in this pass are skipped and retried on a later pass.
				if ((DateTime.Now - chunk.timestamp) > new TimeSpan(0, STREAM_CHUNK_DURATION_MINUTES, 0))
				{
					StreamDownloadBunchOfPlayersForMissionId(mId);
				}
				else
				{
					if (ENABLE_STREAM_LOGS)
						Debug.Log("Stream idle for missionId: " + mId + ",curmId : " + UserData.Stats.CurrentMissionId);
				}
			}
			yield return new WaitForSeconds(STREAM_INTERVAL_PERIOD_SECONDS);
		}
	}

	/// <summary>
	/// Returns the current id followed by the nextMissions ids of the current mission and up to
	/// five following main missions. Duplicates are kept, and an unknown current id gives just that
	/// id.
	/// </summary>
	private List<int> GetMissionsForward(int fromCurrent)
	{
		List<int> list = new List<int>();
		int forwardCount = STREAM_FORWARD_COUNT;
		list.Add(fromCurrent);
		for (GameMission m = GameMission.Get(fromCurrent); m != null && forwardCount >= 0; --forwardCount, m = m.nextMainMission)
		{
			foreach (var mission in m.nextMissions)
			{
				list.Add(mission.Id);
			}
		}
		return list;
	}

	/// <summary>
	/// returns cached array if yet have
	/// </summary>
	public static List<ArmyDescription> GetStreamedArmiesListForMissionId(int missionId)
	{
		StreamedArmyChunkForMission armies = null;
		if (_streamedArmies == null || !_streamedArmies.TryGetValue(missionId, out armies))
		{
			return null;
		}
		return armies.armies;
	}

	/// <summary>
	/// Skipped while another download runs or while offline. On OK the chunk gets the armies and
	/// the current time and the whole cache is saved. On failure the old chunk stays expired and is
	/// retried later. The lock is released either way.
	/// </summary>
	void StreamDownloadBunchOfPlayersForMissionId(int streamingMissionIdChunk)
	{
		if (_streamChunkLockMissionId != 0)
		{
			return;  // one in progress
		}

		if (!IsOnline)
		{
			return;
		}

		_streamChunkLockMissionId = streamingMissionIdChunk;
		PvPManagerProxy.remoteInstance.GetStreamedSetForApvp(
			streamingMissionIdChunk, (armies, status) =>
			{
				switch (status)
				{
					case SharedConsts.ServerResponseCodes.OK:
						StreamedArmyChunkForMission chunk = null;
						if (!_streamedArmies.TryGetValue(_streamChunkLockMissionId, out chunk))
						{
							chunk = new StreamedArmyChunkForMission();
						}
						if (ENABLE_STREAM_LOGS) Debug.LogWarning(string.Format("Streamed OK for mid:{0}, count : {1} ", _streamChunkLockMissionId, armies.Count));
						chunk.armies = armies;
						chunk.timestamp = DateTime.Now;
						_streamedArmies[streamingMissionIdChunk] = chunk;
						SaveArmies();
						break;

					default:
						Debug.LogWarning("Stream chunk failed for mission : " + streamingMissionIdChunk + ", " + status);
						break;
				}
				_streamChunkLockMissionId = 0;
			});
	}

	void SaveArmies()
	{
		if (_pendingSaveArmies) return;
		_pendingSaveArmies = true;
		ThreadPool.QueueUserWorkItem(_ =>
		{
			using (FileStream f = File.Create(RemoteWebService.FullDataPath))
			{
				// Serializes the whole dictionary on a thread-pool thread and overwrites the file.
				byte[] bytes = Spark.Serialize(RemoteWebService._streamedArmies);
				f.Write(bytes, 0, bytes.Length);
			}
			_pendingSaveArmies = false;
		});
	}

	/// <summary>
	/// A missing file keeps the in-memory dictionary. A failed deserialize is logged and keeps the
	/// previous one. A null result is replaced with an empty dictionary.
	/// </summary>
	static void LoadArmies()
	{
		if (!File.Exists(RemoteWebService.FullDataPath))
		{
			Debug.LogWarning("Streamed players: local file not exist ");
			return;
		}
		using (FileStream f = File.OpenRead(FullDataPath))
		{
			byte[] bytes = new byte[f.Length];
			f.Read(bytes, 0, bytes.Length);
			try
			{
				RemoteWebService._streamedArmies = Spark.Deserialize<Dictionary<int, StreamedArmyChunkForMission>>(bytes);
			}
			catch (Exception e)
			{
				Debug.LogError("Deserialize streamed players failed: " + e.Message);
			}
			finally
			{
				if (RemoteWebService._streamedArmies == null)
				{
					RemoteWebService._streamedArmies = new Dictionary<int, StreamedArmyChunkForMission>();
				}
			}
		}
	}

	private void Awake()
	{
		// Static request methods start their coroutines on this instance, which is kept alive
		// across scene loads.
		instance = this;
		DontDestroyOnLoad(this);
		StartService();
		Debug.LogWarning("Web service caller started...");
		string hwsa = GameCore.GetHttpWebServiceAddr();
	}
}
