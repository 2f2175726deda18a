using System;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// Size of the creature collection: initial, growing by deltaOnLevelUp each player level up to max.
/// </summary>
[Serializable, ProtoContract]
public class UnitCapParam : GameParamBase
{
    [SerializeField, ProtoMember(1)] private int _initial;
    [SerializeField, ProtoMember(2)] private int _deltaOnLevelUp;
    [SerializeField, ProtoMember(3)] private int _max;

    public int initial { get { return _initial; } }
    public int deltaOnLevelUp { get { return _deltaOnLevelUp; } }
    public int max { get { return _max; } }

    public override void tryValidate()
    {
        clampL(ref _initial, 0);
        clampL(ref _deltaOnLevelUp, 0);
        clampL(ref _max, _initial);
    }
}
