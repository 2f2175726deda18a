using System;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// Fusion: the experience a donor gives, its multipliers, the prices and the chances of an
/// excellent fusion.
/// </summary>
[Serializable, ProtoContract]
public class UnitFusionParam : GameParamBase
{
    /// <summary>
    /// Multiplier on a donor's experience; a donor of the same kind or race gets the bonus one
    /// instead.
    /// </summary>
    [SerializeField, ProtoMember(1)] private float _kDefault = 1f;
    [SerializeField, ProtoMember(2)] private float _bonusKSameUnit = 1f;
    [SerializeField, ProtoMember(3)] private float _bonusKSameRace = 1f;
    /// <summary>
    /// Percent chance that a fusion is excellent.
    /// </summary>
    [SerializeField, ProtoMember(4)] private float _excellentChance;
    [SerializeField, ProtoMember(5)] private Common.LinearTableFunction _levelToPrice = new Common.LinearTableFunction("Level", "Price");
    /// <summary>
    /// Experience by donor level minus recipient level.
    /// </summary>
    [SerializeField, ProtoMember(6)] private Common.LinearTableFunction _fusionExpByDelta = new Common.LinearTableFunction("Level delta", "Exp");
    /// <summary>
    /// By level minus the reference level of the furthest main mission.
    /// </summary>
    [SerializeField, ProtoMember(7)] private Common.LinearTableFunction _fusionExcellentCost = new Common.LinearTableFunction("Level delta", "Cost");
    [SerializeField, ProtoMember(8)] private Common.LinearTableFunction _fusionExcellentExpByDelta = new Common.LinearTableFunction("Level delta", "Exp");
    [SerializeField, ProtoMember(9)] private Common.LinearTableFunction _fusionExcellentChanceByDelta = new Common.LinearTableFunction("Level delta", "Chance");
    /// <summary>
    /// Scale of the creatures being fused and of the result, and of the donors around them.
    /// </summary>
    [SerializeField, ProtoMember(10)] private float _unitForegroundScale = 1f;
    [SerializeField, ProtoMember(11)] private float _unitBackgroundScale = 1f;

    public float kDefault { get { return _kDefault; } }
    public float bonusKSameUnit { get { return _bonusKSameUnit; } }
    public float bonusKSameRace { get { return _bonusKSameRace; } }
    public float excellentChance { get { return _excellentChance; } }
    public Common.LinearTableFunction levelToPrice { get { return _levelToPrice; } }
    public Common.LinearTableFunction fusionExpByDelta { get { return _fusionExpByDelta; } }
    public Common.LinearTableFunction fusionExcellentCost { get { return _fusionExcellentCost; } }
    public Common.LinearTableFunction fusionExcellentExpByDelta { get { return _fusionExcellentExpByDelta; } }
    public Common.LinearTableFunction fusionExcellentChanceByDelta { get { return _fusionExcellentChanceByDelta; } }
    public float unitForegroundScale { get { return _unitForegroundScale; } }
    public float unitBackgroundScale { get { return _unitBackgroundScale; } }

    public override void tryValidate()
    {
        clampL(ref _kDefault, 0f);
        clampL(ref _bonusKSameUnit, 0f);
        clampL(ref _bonusKSameRace, 0f);
        clamp(ref _excellentChance, 0f, 100f);
    }
}
