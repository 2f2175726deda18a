/*
 * Three MongoDB-stored identity records, two holding an id and a name and one holding just an id.
 */
using static Spark;

namespace SharedTypes
{
	/// <summary>
	/// Backing fields start as empty strings, so getters return empty until set, though a setter
	/// can still store null.
	/// </summary>
	[MongoDB.Bson.Serialization.Attributes.BsonIgnoreExtraElements]
	public class GameCenterData
	{
		string _id = string.Empty;
		string _name = string.Empty;

		[Member(1)]
		public string id
		{
			get { return _id; }
			set { _id = value; }
		}
		
		[Member(2)]
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}
	}

	/// <summary>
	/// Same shape and defaults as GameCenterData, stored as its own type.
	/// </summary>
	[MongoDB.Bson.Serialization.Attributes.BsonIgnoreExtraElements]
	public class GameServicesData
	{
		string _id = string.Empty;
		string _name = string.Empty;

		[Member(1)]
		public string id
		{
			get { return _id; }
			set { _id = value; }
		}
		
		[Member(2)]
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}
	}

	/// <summary>
	/// Carries only an id, which also starts as an empty string.
	/// </summary>
	[MongoDB.Bson.Serialization.Attributes.BsonIgnoreExtraElements]
	public class DeviceGuestData
	{
		string _id = string.Empty;

		[Member(1)]
		public string id
		{
			get { return _id; }
			set { _id = value; }
		}
	}
}
