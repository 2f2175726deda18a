/*
 * Holds battle reward settings: a streak coefficient, a table that maps streak to gold, and
 * per-battle-type flags that enable the alive-unit bonus.
 */
using System;
using UnityEngine;
using ProtoBuf;
using Common;
using Veltelix.Battle;

[ProtoContract]
[Serializable]
public class BattleRewardParam : GameParamBase
{

    [ProtoMember(1), SerializeField]
    private float _streakBattleRewardCoeff = 1.5f;

	[ProtoMember(2), SerializeField]
	private bool _flawlessVictoryPvp = true;

	[ProtoMember(3), SerializeField]
	private bool _flawlessVictoryAgression = true;
	
    /// <summary>
    /// A table function labelled Streak to Gold. tryValidate does not touch it.
    /// </summary>
    [ProtoMember(5), SerializeField]
    private LinearTableFunction _streakToGoldReward = new LinearTableFunction(paramName : "Streak", valueName : "Gold");	

	public override void tryValidate()
	{
        clampL(ref _streakBattleRewardCoeff, 0);
	}

    public LinearTableFunction streakToGoldReward { get { return _streakToGoldReward; } }

	/// <summary>
	/// True only for PvP with _flawlessVictoryPvp set, or PortalPvP with _flawlessVictoryAgression
	/// set. Every other battle type gives false.
	/// </summary>
	public bool IsAliveUnitBonusEnabled(BattleType battleType)
	{
		return ((battleType == BattleType.PvP) && _flawlessVictoryPvp) || ((battleType == BattleType.PortalPvP) && _flawlessVictoryAgression);
	}
}
