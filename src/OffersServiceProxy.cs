/*
 * Talks to the OffersService endpoints to fetch the offer bundle, validate an offer revision, read
 * the server time and read a hero's inactivity time. Methods with parameters serialize each one
 * into the request body as a length-prefixed block; methods without parameters send an empty body.
 * Every reply is decoded with Spark into the callback's value type. When the reply carries no
 * bytes, that value falls back to null, false or 0.
 */
using System;
using System.IO;
using SharedTypes;
using static SharedConsts;

public class OffersServiceProxy {
	private static OffersServiceProxy _instance;
	
	private string BASE_URL {
		get {
			return RemoteWebServerConfig.BaseUrl + "OffersService/";
		}
	}
	
	public static OffersServiceProxy remoteInstance {
		get {
			if (_instance == null)
			{
				_instance = new OffersServiceProxy();
			}
			return _instance;
		}
	}
	
	public void GetOfferBundle(Action<OfferBundle, ServerResponseCodes> callback) {
		string url = BASE_URL + "GetOfferBundle";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				OfferBundle response = null;
				if (bytes != null)
				{
					response = Spark.Deserialize<OfferBundle>(bytes);
				}
				callback(response, status);
			}
		});
	}
	
	public void ValidateOffer(int revision, Action<bool, ServerResponseCodes> callback) {
		string url = BASE_URL + "ValidateOffer";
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
	
	/// <summary>
	/// This is the only method in the class that passes the extra true argument to
	/// CreateAsyncRequest.
	/// </summary>
	public void GetServerTime(Action<int, ServerResponseCodes> callback) {
		string url = BASE_URL + "GetServerTime";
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
		}, true);
	}
	
	/// <summary>
	/// The hero id is written as a single length-prefixed field. A reply without bytes reaches the
	/// callback as 0, so a zero result alone does not show success.
	/// </summary>
	public void GetInactivityTime(uint heroId, Action<int, ServerResponseCodes> callback) {
		string url = BASE_URL + "GetInactivityTime";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_heroId = Spark.Serialize(heroId);
		writer.Write(b_heroId.Length);
		writer.Write(b_heroId);
		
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
