/*
 * Describes an asset bundle by its version, CDN server and missions to restart. The constructor
 * gives version -1, an empty server string and an empty list, so a new instance has no null
 * members.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;
using UnityEngine;

namespace SharedTypes
{
	[BsonIgnoreExtraElements]
	public class AssetBundleData
	{
		public AssetBundleData()
		{
			version = -1;
			CDNServer = string.Empty;
			missionsToRestart = new List<int>();
		}
		
		[Member(1)]
		public int version
		{
			get;
			set;
		}

		[Member(2)]
		public string CDNServer
		{
			get;
			set;
		}

		[Member(3)]
		public List<int> missionsToRestart
		{
			get;
			set;
		}
		
	}
	
}
