/*
 * Client calls for the SocialService endpoints: linking, merging and unlinking social network
 * accounts, managing friends and invites, plus calls such as image upload. Each method builds a
 * fresh BinaryWriter over a MemoryStream and writes its arguments in declaration order, each as a
 * four-byte length followed by the Spark-serialized bytes. It then hands the URL, writer and
 * callback to RemoteWebService.CreateAsyncRequest. Status-only callbacks are passed through
 * directly. Typed callbacks are wrapped so the reply is deserialized first, with null or 0 used
 * when no bytes arrive. Only Merge passes the extra true argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharedTypes;
using static SharedConsts;

public class SocialServiceProxy {
	private static SocialServiceProxy _instance;
	
	private string BASE_URL {
		get {
			return RemoteWebServerConfig.BaseUrl + "SocialService/";
		}
	}
	
	/// <summary>
	/// Lazily creates the shared instance, which holds no per-call state because every method
	/// builds its own writer.
	/// </summary>
	public static SocialServiceProxy remoteInstance {
		get {
			if (_instance == null)
			{
				_instance = new SocialServiceProxy();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// The body is five length-prefixed blocks in a fixed order: clientId, socialNetworkPrefix,
	/// socialNetworkId, socNetworkName, then mineIsChosen. The blocks carry no names, so only their
	/// order identifies them.
	/// </summary>
	public void Merge(uint clientId, string socialNetworkPrefix, string socialNetworkId, string socNetworkName, bool mineIsChosen, Action<ServerResponseCodes> callback) {
		string url = BASE_URL + "Merge";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_clientId = Spark.Serialize(clientId);
		writer.Write(b_clientId.Length);
		writer.Write(b_clientId);
		// Each block is the 4-byte length and then the bytes, so a string that serializes to 10
		// bytes adds 14 bytes to the body.
		byte[] b_socialNetworkPrefix = Spark.Serialize(socialNetworkPrefix);
		writer.Write(b_socialNetworkPrefix.Length);
		writer.Write(b_socialNetworkPrefix);
		byte[] b_socialNetworkId = Spark.Serialize(socialNetworkId);
		writer.Write(b_socialNetworkId.Length);
		writer.Write(b_socialNetworkId);
		byte[] b_socNetworkName = Spark.Serialize(socNetworkName);
		writer.Write(b_socNetworkName.Length);
		writer.Write(b_socNetworkName);
		byte[] b_mineIsChosen = Spark.Serialize(mineIsChosen);
		writer.Write(b_mineIsChosen.Length);
		writer.Write(b_mineIsChosen);
		
		// The status-only callback is forwarded as is, together with the extra true argument.
		RemoteWebService.CreateAsyncRequest(url, writer, callback, true);
	}
	
	/// <summary>
	/// Sends the prefix and the id as two length-prefixed blocks and returns a MergeBundle, or null
	/// when the reply has no bytes.
	/// </summary>
	public void GetMergeBundle(string socialNetworkPrefix, string socialNetworkId, Action<MergeBundle, ServerResponseCodes> callback) {
		string url = BASE_URL + "GetMergeBundle";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_socialNetworkPrefix = Spark.Serialize(socialNetworkPrefix);
		writer.Write(b_socialNetworkPrefix.Length);
		writer.Write(b_socialNetworkPrefix);
		byte[] b_socialNetworkId = Spark.Serialize(socialNetworkId);
		writer.Write(b_socialNetworkId.Length);
		writer.Write(b_socialNetworkId);
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				MergeBundle response = null;
				if (bytes != null)
				{
					response = Spark.Deserialize<MergeBundle>(bytes);
				}
				callback(response, status);
			}
		});
	}
	
	/// <summary>
	/// Uses the same prefix-then-id layout as GetMergeBundle, with socName appended as a third
	/// block.
	/// </summary>
	public void AddSocialNetwork(string socialNetworkPrefix, string socialNetworkId, string socName, Action<ServerResponseCodes> callback) {
		string url = BASE_URL + "AddSocialNetwork";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_socialNetworkPrefix = Spark.Serialize(socialNetworkPrefix);
		writer.Write(b_socialNetworkPrefix.Length);
		writer.Write(b_socialNetworkPrefix);
		byte[] b_socialNetworkId = Spark.Serialize(socialNetworkId);
		writer.Write(b_socialNetworkId.Length);
		writer.Write(b_socialNetworkId);
		byte[] b_socName = Spark.Serialize(socName);
		writer.Write(b_socName.Length);
		writer.Write(b_socName);
		
		RemoteWebService.CreateAsyncRequest(url, writer, callback);
	}
	
	/// <summary>
	/// Sends only the prefix as one length-prefixed block; the callback gets the status code alone.
	/// </summary>
	public void RemoveSocialNetwork(string socialNetworkPrefix, Action<ServerResponseCodes> callback) {
		string url = BASE_URL + "RemoveSocialNetwork";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_socialNetworkPrefix = Spark.Serialize(socialNetworkPrefix);
		writer.Write(b_socialNetworkPrefix.Length);
		writer.Write(b_socialNetworkPrefix);
		
		RemoteWebService.CreateAsyncRequest(url, writer, callback);
	}
	
	/// <summary>
	/// Takes no arguments, so the body is empty; the reply decodes to a SocialAggregator.
	/// </summary>
	public void GetSocialData(Action<SocialAggregator, ServerResponseCodes> callback) {
		string url = BASE_URL + "GetSocialData";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				SocialAggregator response = null;
				if (bytes != null)
				{
					response = Spark.Deserialize<SocialAggregator>(bytes);
				}
				callback(response, status);
			}
		});
	}
	
	/// <summary>
	/// Writes the prefix first, then friend_id, whereas RemoveFriend and DeclineInvite send the id
	/// alone.
	/// </summary>
	public void AddFriend(string socialNetworkPrefix, uint friend_id, Action<ServerResponseCodes> callback) {
		string url = BASE_URL + "AddFriend";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_socialNetworkPrefix = Spark.Serialize(socialNetworkPrefix);
		writer.Write(b_socialNetworkPrefix.Length);
		writer.Write(b_socialNetworkPrefix);
		byte[] b_friend_id = Spark.Serialize(friend_id);
		writer.Write(b_friend_id.Length);
		writer.Write(b_friend_id);
		
		RemoteWebService.CreateAsyncRequest(url, writer, callback);
	}
	
	public void RemoveFriend(uint friendId, Action<ServerResponseCodes> callback) {
		string url = BASE_URL + "RemoveFriend";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_friendId = Spark.Serialize(friendId);
		writer.Write(b_friendId.Length);
		writer.Write(b_friendId);
		
		RemoteWebService.CreateAsyncRequest(url, writer, callback);
	}
	
	/// <summary>
	/// Decodes FriendInfoLists from the reply, and skips the callback entirely when it is null.
	/// </summary>
	public void getFriendLists(Action<FriendInfoLists, ServerResponseCodes> callback) {
		string url = BASE_URL + "getFriendLists";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		RemoteWebService.CreateAsyncRequest(url, writer, (byte[] bytes, ServerResponseCodes status) => {
			if (callback != null)
			{
				FriendInfoLists response = null;
				if (bytes != null)
				{
					response = Spark.Deserialize<FriendInfoLists>(bytes);
				}
				callback(response, status);
			}
		});
	}
	
	public void DeclineInvite(uint friend_id, Action<ServerResponseCodes> callback) {
		string url = BASE_URL + "DeclineInvite";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_friend_id = Spark.Serialize(friend_id);
		writer.Write(b_friend_id.Length);
		writer.Write(b_friend_id);
		
		RemoteWebService.CreateAsyncRequest(url, writer, callback);
	}
	
	/// <summary>
	/// The whole list becomes one block. Spark serializes it once, and the writer prefixes the
	/// total byte count, not the item count.
	/// </summary>
	public void UpdateFriendList(string socialNetworkPrefix, List<string> frendsSocIdList, Action<ServerResponseCodes> callback) {
		string url = BASE_URL + "UpdateFriendList";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_socialNetworkPrefix = Spark.Serialize(socialNetworkPrefix);
		writer.Write(b_socialNetworkPrefix.Length);
		writer.Write(b_socialNetworkPrefix);
		byte[] b_frendsSocIdList = Spark.Serialize(frendsSocIdList);
		writer.Write(b_frendsSocIdList.Length);
		writer.Write(b_frendsSocIdList);
		
		RemoteWebService.CreateAsyncRequest(url, writer, callback);
	}
	
	/// <summary>
	/// Like UpdateFriendList, the ids go out as a single serialized block, here with no prefix
	/// argument.
	/// </summary>
	public void AddInvitedFriends(List<string> socialNetworkIds, Action<ServerResponseCodes> callback) {
		string url = BASE_URL + "AddInvitedFriends";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_socialNetworkIds = Spark.Serialize(socialNetworkIds);
		writer.Write(b_socialNetworkIds.Length);
		writer.Write(b_socialNetworkIds);
		
		RemoteWebService.CreateAsyncRequest(url, writer, callback);
	}
	
	/// <summary>
	/// A missing reply yields 0, the same as a real count of zero, so the status code decides which
	/// applies.
	/// </summary>
	public void getUserInvites(Action<int, ServerResponseCodes> callback) {
		string url = BASE_URL + "getUserInvites";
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
	
	/// <summary>
	/// Sends an empty body, and the outcome is only the status code.
	/// </summary>
	public void addPlayerFB(Action<ServerResponseCodes> callback) {
		string url = BASE_URL + "addPlayerFB";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		
		RemoteWebService.CreateAsyncRequest(url, writer, callback);
	}
	
	/// <summary>
	/// The single string argument is written as one length-prefixed block.
	/// </summary>
	public void CleanParseInstalls(string currentObjectId, Action<ServerResponseCodes> callback) {
		string url = BASE_URL + "CleanParseInstalls";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_currentObjectId = Spark.Serialize(currentObjectId);
		writer.Write(b_currentObjectId.Length);
		writer.Write(b_currentObjectId);
		
		RemoteWebService.CreateAsyncRequest(url, writer, callback);
	}
	
	/// <summary>
	/// The image bytes go through Spark.Serialize rather than being written raw, so the block
	/// length is that of the serialized form. The reply is decoded as a string.
	/// </summary>
	public void uploadImage(byte[] image, Action<string, ServerResponseCodes> callback) {
		string url = BASE_URL + "uploadImage";
		BinaryWriter writer = new BinaryWriter(new MemoryStream());
		byte[] b_image = Spark.Serialize(image);
		writer.Write(b_image.Length);
		writer.Write(b_image);
		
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
	
	/// <summary>
	/// Takes no arguments and decodes the reply as a string, which is null when no bytes come back.
	/// </summary>
	public void SendMePush(Action<string, ServerResponseCodes> callback) {
		string url = BASE_URL + "SendMePush";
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
