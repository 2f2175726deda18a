using System;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// How much a creature's parameters grow per level.
/// </summary>
[Serializable, ProtoContract]
public class UnitUpgradeParam : GameParamBase
{
    /// <summary>
    /// Percent of the base value added per level.
    /// </summary>
    [SerializeField, ProtoMember(1)] private float _upgradeStep;

    public float upgradeStep { get { return _upgradeStep; } }

    public override void tryValidate()
    {
        clampL(ref _upgradeStep, 0f);
    }
}
