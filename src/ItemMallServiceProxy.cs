/*
 * Fetches the server time as a double and the store layout from the ItemMallService endpoints.
 * Both calls send an empty body and decode the reply with Spark. They substitute 0.0 or null when
 * no bytes come back, then pass the value and status to the callback.
 */
using System;
using System.IO;
using SharedTypes;
using static SharedConsts;

public class ItemMallServiceProxy {
	private static ItemMallServiceProxy _instance;
	
	private string BASE_URL {
		get {
			return RemoteWebServerConfig.BaseUrl + "ItemMallService/";
		}
	}
	
	public static ItemMallServiceProxy remoteInstance {
		get {
			if (_instance == null)
			{
				_instance = new ItemMallServiceProxy();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Differs from OffersServiceProxy.GetServerTime, which decodes an int from a separate endpoint
	/// group.
	/// </summary>
	public void GetServerTime(Action<double, ServerResponseCodes> callback) {
		string url = BASE_URL + "GetServerTime";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				double response = 0.0;
				if (bytes != null)
				{
					response = Spark.Deserialize<double>(bytes);
				}
				callback(response, status);
			}
		});
	}
	
	public void GetStoreLayout(Action<StoreLayout, ServerResponseCodes> callback) {
		string url = BASE_URL + "GetStoreLayout";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				StoreLayout response = null;
				if (bytes != null)
				{
					response = Spark.Deserialize<StoreLayout>(bytes);
				}
				callback(response, status);
			}
		});
	}
	
}
