/*
 * Holds invasion and capture tuning values, most of them coefficients that default to 1.
 * BattleProcessor multiplies invasionDefenceBattleCostK and stealFriendPointsK into point amounts.
 * tryValidate passes every float field to clampL with a zero floor. The integer portal radius and
 * the portal currency are not passed to it.
 */
using System;
using ProtoBuf;
using SharedTypes;
using UnityEngine;

[ProtoContract]
[Serializable]
public class BattleCaptureParam : GameParamBase
{
	[SerializeField]
	[ProtoMember(1)]
	private float _invasionDefenceRewardK = 1;
	public float invasionDefenceRewardK
	{
		get { return _invasionDefenceRewardK; }
	}
	
	[SerializeField]
	[ProtoMember(2)]
	private float _invasionDefenceBattleCostK = 1;
	public float invasionDefenceBattleCostK
	{
		get { return _invasionDefenceBattleCostK; }
	}
	
	[SerializeField]
	[ProtoMember(3)]
	private float _invasionDefenceCooldownMin = 1;
	public float invasionDefenceCooldownMin
	{
		get { return _invasionDefenceCooldownMin; }
	}
	
	[SerializeField]
	[ProtoMember(4)]
	private float _invasionMessageLifeTime = 1;
	public float invasionMessageLifeTime
	{
		get { return _invasionMessageLifeTime; }
	}
	
	[ProtoMember(5), SerializeField] 
	private float _timeBeforeInvasion = 1f;
	public float timeBeforeInvasion { get { return _timeBeforeInvasion; }}

	
	[SerializeField]
	[ProtoMember(6)]
	private int _invasionDefencePortalRadius = 3;
	public int invasionDefencePortalRadius
	{
		get { return _invasionDefencePortalRadius; }
	}

	/// <summary>
	/// Unlike the neighbouring coefficients, this one starts at 0.
	/// </summary>
	[SerializeField, ProtoMember(7)]
	private float _armyStrengthKValue = 0;
	public float armyStrengthKValue { get { return _armyStrengthKValue; }}

	[SerializeField, ProtoMember(8)]
	private float _stealFriendPointsK = 1f;
	public float stealFriendPointsK { get { return _stealFriendPointsK; }}

	/// <summary>
	/// The currency charged at the portal starts as FRIENDS_POINTS. No validation applies to it.
	/// </summary>
	[SerializeField, ProtoMember(11)]
	private UserResource _portalCurrency  = UserResource.FRIENDS_POINTS;
	public UserResource portalCurrency
	{
		get { return _portalCurrency; }
	}

	public override void tryValidate()
	{
		clampL(ref _invasionDefenceRewardK, 0);
		clampL(ref _invasionDefenceBattleCostK, 0);
		clampL(ref _invasionDefenceCooldownMin, 0);
		clampL(ref _invasionMessageLifeTime, 0);
		clampL(ref _timeBeforeInvasion, 0);
		clampL(ref _armyStrengthKValue, 0f);
		clampL(ref _stealFriendPointsK, 0f);
	}
}
