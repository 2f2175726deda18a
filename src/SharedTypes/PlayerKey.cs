/*
 * A player key document stored in MongoDB, plus the reply sent after authentication, which carries
 * a challenge, server addresses, client config, chat mute, ban reason, A/B test info and client
 * IP.
 */
using System;
using static Spark;
using MongoDB.Bson.Serialization.Attributes;

namespace SharedTypes
{  
	/// <summary>
	/// Unknown fields in stored documents are skipped rather than failing deserialization.
	/// </summary>
	[BsonIgnoreExtraElements]
	public class PlayerKey
	{
		/// <summary>
		/// The client id is the document id and is stored as a BSON double, with overflow allowed
		/// during conversion.
		/// </summary>
		[Member(1)]
		[BsonId]
		[BsonRepresentation(MongoDB.Bson.BsonType.Double, AllowOverflow = true)]
		public uint clientId { get; set; }

		[Member(2)]
		[BsonElement("key")]
		public byte[] key { get; set; }
	}


	/// <summary>
	/// Every property is tagged with a Member number from 1 to 9.
	/// </summary>
	public class AuthResponse
	{
		[Member(1)]
		public byte[] Challange { get; set; }

		[Member(2)]
		public string WebServerAddrs { get; set; }

		[Member(3)]
		public string ChatServerAddrs { get; set; }

		[Member(4)]
		public gmtool.ClientConfig ClientConfig { get; set; }

		[Member(5)]
		public string CDNServerAddrs { get; set; }		
		
		[Member(6)]
		public bool ChatMute { get; set; }
		                          
		[Member(7)]
		public SharedConsts.EffectReason banReason { get; set; }

		[Member(8)]
		public ABGroupInfo ABinfo { get; set;}

		[Member(9)]
		public string clientIP { get; set;}
	}

	public class ABGroupInfo
	{
		[Member(0)]
		public SharedConsts.ABTestGroup group { get; set;}

		[Member(1)]
		public bool testInProgress { get; set;}
	}



}
