using System;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// What a sold creature pays: the currency, and the price by creature level.
/// </summary>
[Serializable, ProtoContract]
public class UnitSellingParam : GameParamBase
{
    [SerializeField, ProtoMember(1)] private SharedTypes.UserResource _currency = SharedTypes.UserResource.GOLD;
    [SerializeField, ProtoMember(2)] private Common.LinearTableFunction _levelToPrice = new Common.LinearTableFunction("Level", "Price");

    public SharedTypes.UserResource currency { get { return _currency; } }
    public Common.LinearTableFunction levelToPrice { get { return _levelToPrice; } }

    public override void tryValidate()
    {
    }
}
