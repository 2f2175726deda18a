/*
 * Requests game event data, the server's current time and a revision check from the
 * GameEventsService endpoints. No method returns a value; results arrive only through the callback
 * as the decoded value plus the status code. The decoding wrapper skips the callback entirely when
 * the caller passed null.
 */
using System;
using System.IO;
using SharedTypes;
using static SharedConsts;

public class GameEventsServiceProxy {
	private static GameEventsServiceProxy _instance;
	
	private string BASE_URL {
		get {
			return RemoteWebServerConfig.BaseUrl + "GameEventsService/";
		}
	}
	
	public static GameEventsServiceProxy remoteInstance {
		get {
			if (_instance == null)
			{
				_instance = new GameEventsServiceProxy();
			}
			return _instance;
		}
	}
	
	public void ValidateEventsRevision(int revision, Action<bool, ServerResponseCodes> callback) {
		string url = BASE_URL + "ValidateEventsRevision";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		// The revision travels as one length-prefixed field. BinaryWriter.Write(int) emits the
		// byte count as four little-endian bytes, followed by the serialized payload, so a 4-byte
		// serialized value would make an 8-byte body.
		byte[] b_revision = Spark.Serialize(revision);
		writer.Write(b_revision.Length);
		writer.Write(b_revision);
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				// With no reply bytes the callback gets false, which only the status code can tell
				// apart from a real false answer.
				bool response = false;
				if (bytes != null)
				{
					response = Spark.Deserialize<bool>(bytes);
				}
				callback(response, status);
			}
		});
	}
	
	public void GetGameEventsData(Action<GameEventData, ServerResponseCodes> callback) {
		string url = BASE_URL + "GetGameEventsData";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				GameEventData response = null;
				if (bytes != null)
				{
					response = Spark.Deserialize<GameEventData>(bytes);
				}
				callback(response, status);
			}
		});
	}
	
	public void GetCurrentTime(Action<int, ServerResponseCodes> callback) {
		string url = BASE_URL + "GetCurrentTime";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				int response = 0;
				if (bytes != null)
				{
					response = Spark.Deserialize<int>(bytes);
				}
				callback(response, status);
			}
		});
	}
	
}
