using System;
using Veltelix.Battle;
using Veltelix.BattleLogic;


/// <summary>
/// Points to an AbilityData by id, with a level, for a unit's auto (slot 0) or special (slot 1)
/// ability. Data and texts are looked up in storage on every access.
/// </summary>
public class Ability
{
	public const int INVALID_ID = -1;
	public const int MIN_LEVEL  = 0;

	public Ability (int id)
	{
		m_id = id;
	}

	/// <summary>
	/// Placeholder for an empty ability slot, so every ability keeps its slot index.
	/// </summary>
	public static Ability GetInvalidAbility ()
	{
		return new Ability( INVALID_ID );
	}

	public int Id
	{
		get { return m_id; }
	}

	public int Level
	{
		get { return m_level; }
	}

	/// <summary>
	/// Factor on the ability's expression results. Active abilities are never broken, so they
	/// work at full strength.
	/// </summary>
	public float ResultModifier
	{
		get { return m_resultModifier; }
	}

	/// <summary>
	/// Null for the invalid placeholder and for an id missing from storage; the latter is logged.
	/// </summary>
	public AbilityData AbilityData
	{
		get
		{
			if( m_id == INVALID_ID )
				return null;

			AbilityData data = AbilityData.Get( m_id );
			if( data == null )
				UnityEngine.Debug.LogError( "Ability with id " + m_id + " not exist" );
			return data;
		}
	}

	public string Name { get { return (AbilityData != null) ? AbilityData.Name : null; } }
	public string Desc { get { return (AbilityData != null) ? AbilityData.Desc : null; } }
	public string Icon { get { return (AbilityData != null) ? AbilityData.Icon : null; } }

	public UnitAnim Animation { get { return (AbilityData != null) ? AbilityData.Animation : UnitAnim.Idle; } }
	public string CasterEffect { get { return (AbilityData != null) ? AbilityData.CasterEffect : null; } }
	public EffectAnchorType CasterEffectAnchor { get { return (AbilityData != null) ? AbilityData.CasterEffectAnchor : EffectAnchorType.None; } }

	private readonly int m_id = INVALID_ID;
	private readonly int m_level = MIN_LEVEL;
	private readonly float m_resultModifier = 1f;
}
