using System;
using ProtoBuf;
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Veltelix.Battle;

/// <summary>
/// A creature's effect per level, by rarity.
/// </summary>
[Serializable, ProtoContract]
public class UnitEffectParam : GameParamBase
{
    /// <summary>
    /// Indexed by rarity; a rarity past the end takes the last.
    /// </summary>
    [SerializeField, ProtoMember(1)] private List<float> _effectCoeffs = new List<float>();


    public float getEffectCoeff(UnitRarity rarity)
    {
        if (_effectCoeffs.Count == 0)
            return 0f;
        return _effectCoeffs[Math.Min((int)rarity, _effectCoeffs.Count - 1)];
    }

    public override void tryValidate()
    {
        if (_effectCoeffs == null)
            _effectCoeffs = new List<float>();
        for (int i = 0; i < _effectCoeffs.Count; i++)
        {
            float coeff = _effectCoeffs[i];
            // A coefficient of 0 would make GetNearestLevelForEffect divide by it.
            clampL(ref coeff, float.Epsilon);
            _effectCoeffs[i] = coeff;
        }
    }
}
