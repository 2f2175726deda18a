using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Veltelix.BattleLogic;
using Veltelix.Battle;
using Veltelix.Common;
using UnityEngine;
using ProtoBuf;


/// <summary>
/// Static definition of an active (auto or special) ability, fetched from storage by id: its
/// actions, the additional actions that follow them, and what the battle view shows while it is
/// cast. ProtoMember numbers are the stored field ids, so changing one breaks existing data.
/// </summary>
[Serializable]
[ProtoContract]
public class AbilityData : IStorageData
{
	[SerializeField]
	[ProtoMember( 1 )]
	private int m_id = -1;

	[SerializeField]
	[ProtoMember( 2 )]
	private string m_icon = string.Empty;

	[SerializeField]
	[ProtoMember( 3 )]
	private UnitAnim m_animation = UnitAnim.Attack;

	[SerializeField]
	[ProtoMember( 4 )]
	private string m_casterEffect = string.Empty;

	[SerializeField]
	[ProtoMember( 5 )]
	private EffectAnchorType m_casterEffectAnchor;

	[SerializeField]
	[ProtoMember( 6 )]
	private string m_globalEffect = string.Empty;

	/// <summary>
	/// When set, the global effect is spawned as the cast animation starts instead of when the
	/// effect is applied.
	/// </summary>
	[SerializeField]
	[ProtoMember( 7 )]
	private bool m_globalEffectOnAnimStart;

	[SerializeField]
	[ProtoMember( 8 )]
	private string m_cameraName = string.Empty;

	[SerializeField]
	[ProtoMember( 9 )]
	private float m_cameraDuration;

	[SerializeField]
	[ProtoMember( 10 )]
	private bool m_aoeCamera;

	[SerializeField]
	[ProtoMember( 11 )]
	private int m_hitEffectId = -1;

	/// <summary>
	/// OverwriteList replaces the default attack instead of appending to it, so loaded data does
	/// not keep the default entry.
	/// </summary>
	[SerializeField]
	[ProtoMember( 12, OverwriteList = true )]
	private List<AbilityAction> m_actions = new List<AbilityAction> { AbilityAction.Attack };

	[SerializeField]
	[ProtoMember( 13, OverwriteList = true )]
	private List<AdditionAbilityAction> m_additionalActions = new List<AdditionAbilityAction>();

	[SerializeField]
	[ProtoMember( 14, OverwriteList = true )]
	private List<string> m_descriptionArgs = new List<string>();

	[SerializeField]
	[ProtoMember( 15, OverwriteList = true )]
	private List<string> m_descriptionArgsCondition = new List<string>();

	/// <summary>
	/// Client-side look only; the server data has no camera shake. Null means no shake.
	/// </summary>
	[SerializeField]
	private ShakeCamera m_shakeCamera;

	public AbilityData () {}

	public static AbilityData Get (int id) {
		return StorageBase<AbilityData>.Instance.Get( id );
	}

	public static bool Exist (int id) {
		return StorageBase<AbilityData>.Instance.Contains( id );
	}

	public int Id
	{
		get{ return m_id; }
	}

	public string Name
	{ get { return GetName( 0 ); } }

	public string Desc
	{ get { return GetDesc( 0 ); } }

	public string Icon
	{
		get { return m_icon; }
	}

	public UnitAnim Animation
	{
		get { return m_animation; }
	}

	public string CasterEffect
	{
		get { return m_casterEffect; }
	}

	public EffectAnchorType CasterEffectAnchor
	{
		get { return m_casterEffectAnchor; }
	}

	public string GlobalEffect
	{
		get { return m_globalEffect; }
	}

	public bool GlobalEffectOnAnimStart
	{
		get { return m_globalEffectOnAnimStart; }
	}

	public string CameraName
	{
		get { return m_cameraName; }
	}

	public float CameraDuration
	{
		get { return m_cameraDuration; }
	}

	public bool AoeCamera
	{
		get { return m_aoeCamera; }
	}

	public ShakeCamera ShakeCamera
	{
		get { return m_shakeCamera; }
	}

	public int HitEffectId
	{
		get { return m_hitEffectId; }
	}

	public ReadOnlyCollection<AbilityAction> Actions
	{
		get { return m_actions.AsReadOnly(); }
	}

	public ReadOnlyCollection<AdditionAbilityAction> AdditionalActions
	{
		get { return m_additionalActions.AsReadOnly(); }
	}

	public ReadOnlyCollection<string> DescriptionArgs
	{
		get { return m_descriptionArgs.AsReadOnly(); }
	}

	public ReadOnlyCollection<string> DescriptionArgsCondition
	{
		get { return m_descriptionArgsCondition.AsReadOnly(); }
	}

	/// <summary>
	/// True when one of the main actions kills the caster itself.
	/// </summary>
	public bool IsSelfKill
	{
		get
		{
			foreach( AbilityAction action in m_actions )
			{
				if( action.Type == ActionType.Kill && action.Side == ActionSide.Self )
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// The level is clamped to the text range, then the loop walks down to the nearest non-empty
	/// name, as for passive abilities.
	/// </summary>
	private string GetName( int level )
	{
		AbilityText t = TextStorage.Abilities[ m_id ];
		if( level < 0 ) level = 0;
		if( level >= t.Count ) level = t.Count - 1;

		for( int i = level; i > -1; --i )
		{
			string n = t.Get( i ).Name;
			if( !string.IsNullOrEmpty( n ) ) return n;
		}
		return string.Empty;
	}

	private string GetDesc( int level )
	{
		AbilityText t = TextStorage.Abilities[ m_id ];
		if( level < 0 ) level = 0;
		if( level >= t.Count ) level = t.Count - 1;

		for( int i = level; i > -1; --i )
		{
			string d = t.Get( i ).Desc;
			if( !string.IsNullOrEmpty( d ) ) return d;
		}
		return string.Empty;
	}
}
