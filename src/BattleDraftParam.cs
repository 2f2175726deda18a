/*
 * Holds the effect range and effect increment for draft battles. tryValidate floors minEffect at 0
 * first, then uses that adjusted value as the floor for maxEffect.
 */
using System;
using UnityEngine;
using ProtoBuf;

[ProtoContract]
[Serializable]
public class BattleDraftParam : GameParamBase
{
	
	[SerializeField, ProtoMember(1)] 
	private int _minEffect;
	public int minEffect { get { return _minEffect; } }

	
	[ProtoMember(2), SerializeField] 
	private int _maxEffect;
	public int maxEffect { get { return _maxEffect; } }
	
	
	[SerializeField, ProtoMember(3)] 
	private int _effectIncrBy;
	public int effectIncrBy { get { return _effectIncrBy; } }
	
	
	
	public override void tryValidate()
	{
		clampL(ref _minEffect, 0);
		clampL(ref _maxEffect, _minEffect);
		clampL(ref _effectIncrBy, 0);
	}
	
}
