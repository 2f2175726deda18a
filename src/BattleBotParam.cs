/*
 * Holds the serialized settings for bot battles, plus a list of per-bot capture configs, and
 * exposes them through getters only. Unity and protobuf both serialize each field, and the
 * ProtoMember numbers identify the values in stored protobuf data, so they must stay fixed.
 * tryValidate passes each numeric field to clampL with a floor, and the nested BotParam follows
 * the same pattern.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using ProtoBuf;

[ProtoContract]
[Serializable]
public class BattleBotParam : GameParamBase
{
	[ProtoBuf.ProtoMember(1), UnityEngine.SerializeField] 
	private bool _battleEmulationEnabled;
	public bool battleEmulationEnabled { get { return _battleEmulationEnabled; } }

	[SerializeField, ProtoMember(2)] 
	private int _botCount;
	public int botCount { get { return _botCount; } }

	[SerializeField, ProtoMember(4)]
	private int _minEffect;
	public int minEffect { get { return _minEffect; } }

	[SerializeField, ProtoMember(5)] 
	private int _maxEffect;
	public int maxEffect { get { return _maxEffect; }}
	
	[SerializeField, ProtoMember(6)] 
	private float _capturePlayerMinInterval;
	public float capturePlayerMinInterval { get { return _capturePlayerMinInterval; }}
	
	[SerializeField, ProtoMember(7)] 
	private List<BotParam> _capturePlayerConfigs = new List<BotParam>();
	/// <summary>
	/// AsReadOnly returns a new wrapper on each call, so callers cannot add or remove configs
	/// through it.
	/// </summary>
	public ReadOnlyCollection<BotParam> capturePlayerConfigs { get { return _capturePlayerConfigs.AsReadOnly(); } }

	[SerializeField, ProtoMember(8)] 
	private int _captureChance = 50;
	public int captureChance { get { return _captureChance; } }

	[SerializeField, ProtoMember(9)] 
	private int _legendaryBoreder = 700;
	public int legendaryBoreder { get { return _legendaryBoreder; } }
	
	public override void tryValidate()
	{
		clampL(ref _botCount, 0);
		clampL(ref _minEffect, 0);
		// Runs after the minEffect line on purpose: the floor for maxEffect is minEffect's already
		// adjusted value.
		clampL(ref _maxEffect, _minEffect);
		clampL(ref _captureChance, 0);
		clampL(ref _capturePlayerMinInterval, 0);
		
		// The capturePlayerConfigs getter calls AsReadOnly on this list and would throw on null,
		// so a null list from deserialization is replaced with an empty one.
		if (_capturePlayerConfigs == null)
		{
			_capturePlayerConfigs = new List<BotParam>();
		}
	}
	

	/// <summary>
	/// One capture config entry, holding an effect range, matchmaking bounds, a timer and a try
	/// count, validated the same way as its parent.
	/// </summary>
	[ProtoContract]
	[Serializable]
	public class BotParam : GameParamBase
	{
		
		[SerializeField, ProtoMember(1)] 
		private int _minBotEffect;
		public int minBotEffect { get { return _minBotEffect; } }

		[SerializeField, ProtoMember(2)] 
		private int _maxBotEffect;
		public int maxBotEffect { get { return _maxBotEffect; } }

		[SerializeField, ProtoMember(3)] 
		private int _matchMakingUpperNH;
		public int matchMakingUpperNH { get { return _matchMakingUpperNH; } }

		[SerializeField, ProtoMember(4)] 
		private int _matchMakingLowerNH;
		public int matchMakingLowerNH { get { return _matchMakingLowerNH; } }

		[SerializeField, ProtoMember(5)] 
		private float _timer;
		public float timer { get { return _timer; } }

		[SerializeField, ProtoMember(6)] 
		private int _numberOfTries;
		public int numberOfTries { get { return _numberOfTries; } }
	
		public override void tryValidate()
		{ 
			clampL(ref _minBotEffect, 0);
			// Must follow the minBotEffect line, because that field's adjusted value is the floor
			// here.
			clampL(ref _maxBotEffect, _minBotEffect);
			clampL(ref _matchMakingLowerNH, 0);
			clampL(ref _matchMakingUpperNH, 0);
			clampL(ref _timer, 0);
			// The floor is 1, not 0 like the other fields.
			clampL(ref _numberOfTries, 1);
		}
	}
	
}
