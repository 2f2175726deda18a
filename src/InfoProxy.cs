/*
 * Queries server information from the Info endpoints: a status-only check plus three calls that
 * each return a string. None of them send arguments, so every request body is an empty writer. The
 * three string calls pass an extra true argument to CreateAsyncRequest. CheckOK does not, and it
 * forwards its callback unchanged instead of wrapping it in a decoder.
 */
using System;
using System.IO;
using SharedTypes;
using static SharedConsts;

public class InfoProxy {
	private static InfoProxy _instance;
	
	private string BASE_URL {
		get {
			return RemoteWebServerConfig.BaseUrl + "Info/";
		}
	}
	
	/// <summary>
	/// Lazily creates one shared instance on first access. Apart from that instance the class keeps
	/// no fields, since the base URL is computed on each read.
	/// </summary>
	public static InfoProxy remoteInstance {
		get {
			if (_instance == null)
			{
				_instance = new InfoProxy();
			}
			return _instance;
		}
	}
	
	public void CheckOK(Action<ServerResponseCodes> callback) {
		string url = BASE_URL + "CheckOK";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		// No decoding wrapper here: the callback receives only the status code.
		RemoteWebService.CreateAsyncRequest(url, writer, callback);
	}
	
	public void GetServerInfo(Action<string, ServerResponseCodes> callback) {
		string url = BASE_URL + "GetServerInfo";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				string response = null;
				if (bytes != null)
				{
					response = Spark.Deserialize<string>(bytes);
				}
				callback(response, status);
			}
		}, true);
	}
	
	public void GetServerVersion(Action<string, ServerResponseCodes> callback) {
		string url = BASE_URL + "GetServerVersion";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				string response = null;
				if (bytes != null)
				{
					response = Spark.Deserialize<string>(bytes);
				}
				callback(response, status);
			}
		}, true);
	}
	
	public void GetServerAddress(Action<string, ServerResponseCodes> callback) {
		string url = BASE_URL + "GetServerAddress";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				string response = null;
				if (bytes != null)
				{
					response = Spark.Deserialize<string>(bytes);
				}
				callback(response, status);
			}
		}, true);
	}
	
}
