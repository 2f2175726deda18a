/*
 * Wraps two parameterless calls on the server's Benchmark endpoint group. Each method builds an
 * empty request body and hands it to RemoteWebService.CreateAsyncRequest. Any returned bytes are
 * decoded as a string before the caller's callback receives that string and the status code. A
 * single lazily created instance is shared through remoteInstance.
 */
using System;
using System.IO;
using SharedTypes;
using static SharedConsts;

public class BenchmarkProxy {
	private static BenchmarkProxy _instance;
	
	private string BASE_URL {
		get {
			return RemoteWebServerConfig.BaseUrl + "Benchmark/";
		}
	}
	
	public static BenchmarkProxy remoteInstance {
		get {
			if (_instance == null)
			{
				_instance = new BenchmarkProxy();
			}
			return _instance;
		}
	}
	
	public void Ping(Action<string, ServerResponseCodes> callback) {
		string url = BASE_URL + "Ping";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		// Unlike Ping2, this call passes an extra true argument to CreateAsyncRequest.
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
	
	public void Ping2(Action<string, ServerResponseCodes> callback) {
		string url = BASE_URL + "Ping2";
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
		});
	}
	
}
