/*
 * Versioned container for a revision, a timestamp and the game data bundle. BSON stores them under
 * the constant element names below and ignores unknown stored elements. The constructor creates
 * the bundle, so GameDataBundle is non-null unless a caller or deserializer sets it to null.
 */
using MongoDB.Bson.Serialization.Attributes;
using static Spark;
using UnityEngine;

namespace SharedTypes
{
	[BsonIgnoreExtraElements]
	public class AssetBundleDataCollection : IVersioned
	{
		/// <summary>
		/// These constants are the BSON element names, so changing one changes the key read from
		/// and written to stored documents.
		/// </summary>
		[BsonIgnore]
		public const string REVISION = "revision";

		[BsonIgnore]
		public const string TS = "ts";

		[BsonIgnore]
		public const string GAME_DATA_BUNDLE = "game_data_bundle";

		public AssetBundleDataCollection()
		{
			_gameDataBundle = new AssetBundleData();
		}

		private int _revision;
		[BsonElement(REVISION)]
		[Member(1)]
		public int Revision
		{
			get { return _revision; }
			set { _revision = value; }
		}

		private long _ts;
		[Member(2)]
		[BsonElement(TS)]
		public long Ts
		{
			get { return _ts; }
			set { _ts = value; }
		}

		private AssetBundleData _gameDataBundle;
		[BsonElement(GAME_DATA_BUNDLE)]
		[Member(3)]
		public AssetBundleData GameDataBundle
		{
			get { return _gameDataBundle; }
			set { _gameDataBundle = value; }
		}
	}
	
}
