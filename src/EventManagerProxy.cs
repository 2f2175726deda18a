/*
 * Client-side calls for the EventManager endpoints on the remote web server. Each method appends
 * its own name to the group's base URL. It writes each argument into a memory-backed BinaryWriter
 * as a 4-byte length followed by the Spark-serialized bytes, then passes the writer to
 * RemoteWebService.CreateAsyncRequest. Replies carrying data are deserialized with Spark into the
 * declared type, while postClientEvents hands its status-only callback straight through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharedTypes;
using static SharedConsts;

public class EventManagerProxy {
	private static EventManagerProxy _instance;
	
	/// <summary>
	/// Read from RemoteWebServerConfig on every access, so a changed base URL applies from the next
	/// request on.
	/// </summary>
	private string BASE_URL {
		get {
			return RemoteWebServerConfig.BaseUrl + "EventManager/";
		}
	}
	
	public static EventManagerProxy remoteInstance {
		get {
			if (_instance == null)
			{
				_instance = new EventManagerProxy();
			}
			return _instance;
		}
	}
	
	public void syncInboxCounters(Action<InboxCounters, ServerResponseCodes> callback) {
		string url = BASE_URL + "syncInboxCounters";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				// Stays null when no bytes arrive, so callers must check the status before using
				// it.
				InboxCounters response = null;
				if (bytes != null)
				{
					response = Spark.Deserialize<InboxCounters>(bytes);
				}
				callback(response, status);
			}
		});
	}
	
	public void getStoredEvents(uint last_rscvd, Action<List<PlayerWebEventData>, ServerResponseCodes> callback) {
		string url = BASE_URL + "getStoredEvents";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_last_rscvd = Spark.Serialize(last_rscvd);
		writer.Write(b_last_rscvd.Length);
		writer.Write(b_last_rscvd);
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				List<PlayerWebEventData> response = null;
				if (bytes != null)
				{
					response = Spark.Deserialize<List<PlayerWebEventData>>(bytes);
				}
				callback(response, status);
			}
		});
	}
	
	public void postClientEvents(List<PlayerWebEventData> events, uint lastPosted, Action<ServerResponseCodes> callback) {
		string url = BASE_URL + "postClientEvents";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_events = Spark.Serialize(events);
		writer.Write(b_events.Length);
		writer.Write(b_events);
		byte[] b_lastPosted = Spark.Serialize(lastPosted);
		writer.Write(b_lastPosted.Length);
		writer.Write(b_lastPosted);
		
		RemoteWebService.CreateAsyncRequest(url, writer, callback);
	}
	
}
