/*
 * Loads the RemoteData payload and checks a revision number against the RemoteDataService
 * endpoints. Both methods build the request URL from the config base URL at call time and write
 * any argument as a length-prefixed Spark blob. They decode the reply before handing it to the
 * callback with the status code.
 */
using System;
using System.IO;
using SharedTypes;
using static SharedConsts;

public class RemoteDataServiceProxy {
	private static RemoteDataServiceProxy _instance;
	
	private string BASE_URL {
		get {
			return RemoteWebServerConfig.BaseUrl + "RemoteDataService/";
		}
	}
	
	public static RemoteDataServiceProxy remoteInstance {
		get {
			if (_instance == null)
			{
				_instance = new RemoteDataServiceProxy();
			}
			return _instance;
		}
	}
	
	public void GetRemoteData(Action<RemoteData, ServerResponseCodes> callback) {
		string url = BASE_URL + "GetRemoteData";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				RemoteData response = null;
				if (bytes != null)
				{
					response = Spark.Deserialize<RemoteData>(bytes);
				}
				callback(response, status);
			}
		});
	}
	
	/// <summary>
	/// The reply maps to false when no bytes arrive, so the status must be checked to tell a failed
	/// call from a rejected revision.
	/// </summary>
	public void ValidateRevision(int revision, Action<bool, ServerResponseCodes> callback) {
		string url = BASE_URL + "ValidateRevision";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_revision = Spark.Serialize(revision);
		writer.Write(b_revision.Length);
		writer.Write(b_revision);
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				bool response = false;
				if (bytes != null)
				{
					response = Spark.Deserialize<bool>(bytes);
				}
				callback(response, status);
			}
		});
	}
	
}
