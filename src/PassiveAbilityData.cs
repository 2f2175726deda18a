/*
 * Static definition of a passive ability, kept in StorageBase under its id and serialized both by
 * Unity and by protobuf through numbered members. It holds the trigger (event type and param),
 * terrain, chance, use count, action list, per-level icon and mission range entries, and
 * description arguments whose expressions PassiveAbility evaluates. Names and descriptions are not
 * stored here: they come from TextStorage, and an empty text at one level falls back to the
 * nearest lower level that has one. The static Get and Exist methods are the lookups
 * PassiveAbility relies on.
 */
using System;
using System.Collections.Generic;
using Veltelix.BattleLogic;
using Veltelix.Common;
using UnityEngine;
using Veltelix.Battle;
using Random = UnityEngine.Random;
using MongoDB.Bson.Serialization.Attributes;
using ProtoBuf;
using SharedTypes;


[Serializable]
[ProtoContract]
public class PassiveAbilityData : IStorageData
{
	/// <summary>
	/// Icons and a mission index range for one level. SetBottom and SetTop keep FirstMissionIndex
	/// no greater than LastMissionIndex: from 5..8, SetBottom(10) gives 10..10, and SetTop(3) then
	/// gives 3..3.
	/// </summary>
	[Serializable]
	[ProtoContract]
	public class LevelDesc
	{
		[SerializeField]
		[ProtoMember( 1 )]
		private string m_icon = string.Empty;

		[ProtoMember( 4 )]
		[SerializeField]
		private string m_iconCorrupted = string.Empty;

		[SerializeField]
		[ProtoMember( 2 )]
		private int m_firstMissionIndex;
		
		[ProtoMember( 3 )]
		[SerializeField]
		private int m_lastMissionIndex;
		
		[ProtoMember( 5 )]
		[SerializeField] 
		private string m_iconSmall = "fuse/fuse_passiveskill_vital_1lvl";

		public LevelDesc()
		{}

		/// <summary>
		/// SetBottom runs before SetTop. Arguments (4, 9) give 4..9; reversed arguments (9, 4)
		/// first give 9..9, then 4..4.
		/// </summary>
		public LevelDesc( string icon, string iconCorrupted, string iconSmall, int firstMissionIndex, int lastMissionIndex )
		{
			m_icon = icon;
			m_iconCorrupted = iconCorrupted;
			m_iconSmall = iconSmall;
			SetBottom( firstMissionIndex );
			SetTop( lastMissionIndex );
		}
		
		public string Icon{
			get { return m_icon; }
			set { m_icon = value; }
		}

		public string IconCorrupted {
			get { return m_iconCorrupted; }
			set { m_iconCorrupted = value; }
		}

		public string IconSmall{
			get{ return m_iconSmall;}
			set{ m_iconSmall = value;}
		}

		public int FirstMissionIndex
		{
			get { return m_firstMissionIndex; }
		}
		
		public int LastMissionIndex
		{
			get { return m_lastMissionIndex; }
		}
		
		public void SetBottom( int missionIndex )
		{
			m_firstMissionIndex = missionIndex;
			if( m_lastMissionIndex < m_firstMissionIndex ) m_lastMissionIndex = m_firstMissionIndex;
		}
		
		public void SetTop( int missionIndex )
		{
			m_lastMissionIndex = missionIndex;
			if( m_firstMissionIndex > m_lastMissionIndex ) m_firstMissionIndex = m_lastMissionIndex;
		}
	}
	
	/// <summary>
	/// Pairs a description parameter with an expression string; PassiveAbility.GetDescriptionParam
	/// sums every argument whose parameter matches the one requested.
	/// </summary>
	[Serializable]
	[ProtoContract]
	public class AbilityDescriptionArg
	{
		[SerializeField]
		[ProtoMember( 1 )]
		private UnitPassiveDescParam m_param = UnitPassiveDescParam.Attack;

		[SerializeField]
		[ProtoMember( 2 )]
		private string				m_expression = string.Empty;

		public AbilityDescriptionArg()
		{}

		public AbilityDescriptionArg(UnitPassiveDescParam param, string expression)
		{
			m_param      = param;
			m_expression = expression;
		}
		
		public UnitPassiveDescParam Param
		{
			get{ return m_param; }
		}
		
		public string Expression
		{
			get{ return m_expression; }
		}
	}

	/// <summary>
	/// The ProtoMember numbers are the protobuf field ids, so they must stay stable, while the
	/// order of fields in the source does not matter.
	/// </summary>
	[ProtoMember( 8 )]
	[SerializeField]
	private int m_eventParam = 0;

	[SerializeField]
	[ProtoMember( 1 )]
	private int m_id = -1;

	[ProtoMember( 2 )]
	[SerializeField]
	private List<LevelDesc> m_levelDesc = new List<LevelDesc>();

	[SerializeField]
	[ProtoMember( 3 )]
	private int m_baseChance = 10;

	[SerializeField]
	[ProtoMember( 4 )]
	private int m_chancePerLevel = 5;

	[SerializeField]
	[ProtoMember( 5 )]
	private int m_timesToUse = 1;

	[SerializeField]
	[ProtoMember( 10 )]
	private TerrainType m_terrain;

	[SerializeField]
	[ProtoMember( 7 )]
	private UnitEventType m_eventType = UnitEventType.Spawn;

	/// <summary>
	/// OverwriteList makes deserialization replace the default AttackBonus entry instead of
	/// appending to it.
	/// </summary>
	[SerializeField]
	[ProtoMember( 11, OverwriteList = true )]
	private List<AbilityAction> m_actions = new List<AbilityAction> { AbilityAction.AttackBonus };

	[ProtoMember(15)]
	[SerializeField]
	private AbilityActionSpace m_actionSpace;

	/// <summary>
	/// OverwriteList makes deserialization replace this list instead of appending to it.
	/// </summary>
	[SerializeField]
	[ProtoMember( 12, OverwriteList = true )]
	private List<AbilityDescriptionArg> m_descriptionArgs = new List<AbilityDescriptionArg>();

	/// <summary>
	/// Index into m_descriptionArgs that selects the condition expression; -1 means there is none.
	/// </summary>
	[ProtoMember( 13 )]
	[SerializeField]
	private int m_descriptionArgCondition = -1;

	[SerializeField]
	[ProtoMember( 14 )]
	private int m_hitEffectId = -1;

	[SerializeField]
	[ProtoMember( 16 )]
	private string og_id = string.Empty;

	[SerializeField]
	[ProtoMember( 17 )]
	private string og_id_live = string.Empty;


	/**
         * private fields
         * */
	private List<string> DescriptionArgsCondition_cached = new List<string>();
	
	public PassiveAbilityData () {}
	
	public static PassiveAbilityData Get (int id) {
		return StorageBase<PassiveAbilityData>.Instance.Get( id );
	}

	public static bool Exist (int id) {
		return StorageBase<PassiveAbilityData>.Instance.Contains( id );
	}
	
	/// <summary>
	/// Reads nothing from storage; the result comes from the mission's generator for the given
	/// terrain.
	/// </summary>
	public static PassiveAbility GetMetagameAbility (TerrainType terrain, GameMission mission)
	{
		return mission.actualPassiveAbilityGenerator.Generate( terrain );
	}
	
	public int Id
	{
		get{ return m_id; }
	}
	
	public TerrainType Terrain
	{
		get { return m_terrain; }
	}
	
	public UnitEventType EventType
	{
		get { return m_eventType; }
	}

	public int EventParam
	{
		get { return m_eventParam; }
	}
	
	public int BaseChance
	{
		get { return m_baseChance; }
	}

	public int ChancePerLevel
	{
		get { return m_chancePerLevel; }
	}

	public int TimesToUse
	{
		get { return m_timesToUse; }
	}

	public AbilityActionSpace ActionSpace
	{
		get { return m_actionSpace; }
	}
	
	public string OGId
	{
		get{ return og_id; }
	}
	
	public string OGIdLive
	{
		get{ return og_id_live; }
	}
	
	/// <summary>
	/// Name and Desc always ask for level 0 text.
	/// </summary>
	public string Name
	{ get { return GetName( 0 ); } }

	public string Desc
	{ get { return GetDesc( 0 ); } }

	public string Icon
	{
		get
		{
			// Returns an empty string when there are no level entries; otherwise returns the first
			// entry's icon.
			return m_levelDesc.Count <= 0 ? string.Empty : m_levelDesc[0].Icon;
		}
		
		// These private setters write to the first level entry, so they need at least one entry to
		// exist.
		private set { m_levelDesc[0].Icon = value; }
	}

	public string IconCorrupted
	{
		get
		{
			return m_levelDesc.Count <= 0 ? string.Empty : m_levelDesc[0].IconCorrupted;
		}
		
		private set { m_levelDesc[0].IconCorrupted = value; }
	}

	public string IconSmall
	{
		get
		{
			return m_levelDesc.Count <= 0 ? string.Empty : m_levelDesc[0].IconSmall;
		}
		
		private set { m_levelDesc[0].IconSmall = value; }
	}
	
	/// <summary>
	/// The level is clamped to 0..Count-1, then the loop walks down to the first non-empty name.
	/// With three levels and a request for level 5, the search starts at 2; if levels 2 and 1 are
	/// empty, the name at level 0 is returned. A count of 0 makes the level -1, so the loop is
	/// skipped and an empty string is returned.
	/// </summary>
	private string GetName( int level )
	{
		PassiveAbilityText t = TextStorage.PassiveAbilities[ m_id ];
		if( level < 0 ) level = 0;
		if( level >= t.Count ) level = t.Count - 1;
		
		for( int i = level; i > -1; --i )
		{
			string n = t.Get( i ).Name;
			if( !string.IsNullOrEmpty( n ) ) return n;
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Follows the same clamp-and-fall-back rule as GetName, applied to descriptions.
	/// </summary>
	private string GetDesc( int level )
	{
		PassiveAbilityText t = TextStorage.PassiveAbilities[ m_id ];
		if( level < 0 ) level = 0;
		if( level >= t.Count ) level = t.Count - 1;
		
		for( int i = level; i > -1; --i )
		{
			string d = t.Get( i ).Desc;
			if( !string.IsNullOrEmpty( d ) ) return d;
		}
		return string.Empty;
	}

	public System.Collections.ObjectModel.ReadOnlyCollection<AbilityDescriptionArg> DescriptionArgs
	{
		// Returns a read-only wrapper, so callers cannot change the stored list.
		get { return m_descriptionArgs.AsReadOnly(); }
	}

	public System.Collections.ObjectModel.ReadOnlyCollection<string> DescriptionArgsCondition
	{
		get 
		{
			// Filled lazily on the first read, and only while the cache is empty, so it holds at
			// most one expression.
			if( m_descriptionArgCondition != -1 && DescriptionArgsCondition_cached.Count == 0 )
				DescriptionArgsCondition_cached.Add( DescriptionArgs[ m_descriptionArgCondition ].Expression );
			return DescriptionArgsCondition_cached.AsReadOnly(); 
		}
	}

	public System.Collections.ObjectModel.ReadOnlyCollection<AbilityAction> Actions
	{
		get { return m_actions.AsReadOnly(); }
	}

	public int HitEffectId
	{
		get { return m_hitEffectId; }
	}
}
