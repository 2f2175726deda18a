/*
 * Represents one passive ability held by a unit. It stores only an id into PassiveAbilityData
 * storage, a level and a broken flag, and reads name, icons, chance and description arguments from
 * the stored record each time they are asked for. The broken flag scales evaluated description
 * expressions through ResultModifier. Chance is the record's base chance plus its per-level chance
 * times the level, clamped to 0..100.
 */
using System;
using Veltelix.BattleLogic;
using JsonFx.Json;
using static Spark;
using SharedTypes;
using Veltelix.Common;
using Veltelix.Battle;
using MongoDB.Bson.Serialization.Attributes;


public class PassiveAbility
{
	
	public const int     INVALID_ID = -1;
	public const int     MIN_LEVEL  = 0;
	
	public PassiveAbility ()
	{}
	
	/// <summary>
	/// Level defaults to 0, the same value as MIN_LEVEL.
	/// </summary>
	public PassiveAbility (int id)
		: this(id, 0)
	{}
	
	public PassiveAbility (int id, int level)
	{
		m_id    = id;
		m_level = level;
	}
	
	[Member(1)]
	public int Id
	{
		get
		{
			return m_id;
		}
		set
		{
			m_id = value;
		}
	}
	
	[Obsolete]
	[Member(2)]
	public int Level
	{
		get
		{
			return m_level;
		}
		set
		{
			m_level = value;
		}
	}
	
	[Member(3)]
	public bool Broken
	{	
		get
		{
			return m_broken;
		}
		set
		{
			m_broken = value;
		}
	}

	public float ResultModifier
	{
		get
		{
			// A broken ability uses the global broken modifier; any other ability leaves results
			// unscaled at 1.
			return (m_broken ? GameParamStorage.expressionParam.BrokenPassiveAbilityResultModifier : 1f);
		}
	}

	[JsonIgnore]
	public string	Name { get { return (AbilityData != null) ? AbilityData.Name : null; }}
	[JsonIgnore]
	public string	Icon { get { return (AbilityData != null) ? AbilityData.Icon : null; }}
	[JsonIgnore]
	public string	IconCorrupted { get { return (AbilityData != null) ? AbilityData.IconCorrupted : null; }}

	/// <summary>
	/// Assumes Id exists in storage, because AbilityData is dereferenced here without a null check.
	/// </summary>
	public string	Desc { get { return AbilityData.Desc; } }

	public string	IconSmall { get { return AbilityData.IconSmall; } }
	
	[BsonIgnore]
	public bool IsValid
	{
		get{ return PassiveAbilityData.Exist( Id ); }
	}
	
	[BsonIgnore]
	public bool IsMaxChance
	{
		// True once the clamped chance reaches 100, so any higher level adds nothing.
		get{ return GetChance() >= 100; }
	}
	
	[BsonIgnore]
	[JsonIgnore]
	public PassiveAbilityData AbilityData
	{
		get
		{
			// A missing id logs an error and yields null; Name, Icon, IconCorrupted and GetChance
			// check for that null.
			if( !PassiveAbilityData.Exist( m_id ) )
			{
				UnityEngine.Debug.LogError( "PassiveAbility with id " + m_id + " not exist" );
				return null;
			}
			return PassiveAbilityData.Get( m_id );
		}
	}
	
	public int GetChance()
	{
		if( AbilityData == null )
			return 0;
		
		// Example: base 10, 5 per level, level 3 gives 25; level 20 gives 110, which is clamped to
		// 100.
		int chance = AbilityData.BaseChance + AbilityData.ChancePerLevel * m_level;
		if( chance < 0 )
			chance = 0;
		if( chance > 100 )
			chance = 100;
		return chance;
	}
	
	public float GetDescriptionParam(UnitPassiveDescParam param)
	{
		float result = 0f;
		// Every argument whose Param matches is evaluated at Level with ResultModifier and added
		// to the total; if none match, the result is 0.
		foreach( PassiveAbilityData.AbilityDescriptionArg arg in AbilityData.DescriptionArgs )
		{
			if( arg.Param == param )
				result += AbilityExpression.GetResult( arg.Expression, Level, ResultModifier );
		}
		return result;
	}
	
	public PassiveAbility Clone ()
	{
		// The copy also carries the broken flag, so its ResultModifier matches the source.
		PassiveAbility passive = new PassiveAbility( m_id, m_level );
		passive.Broken = m_broken;
		return passive;
	}
	
	//---Private stuffs---
	
	
	// Fields
	
	private int m_level;
	/// <summary>
	/// The parameterless constructor leaves the id at INVALID_ID and the level at 0.
	/// </summary>
	private int m_id = INVALID_ID;
	private bool m_broken;
}
