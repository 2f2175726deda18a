using System;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// Prices in the metagame shop.
/// </summary>
[Serializable, ProtoContract]
public class StoreParam : GameParamBase
{
    /// <summary>
    /// How many lives may be bought in one mission.
    /// </summary>
    [SerializeField, ProtoMember(1)] private int _lifeSeqLimit;
    /// <summary>
    /// Price coefficient by the number of the purchase in the mission.
    /// </summary>
    [SerializeField, ProtoMember(2)] private Common.LinearTableFunction _lifeSeqToPriceCoeff = new Common.LinearTableFunction("Seq", "Price coeff.");
    [SerializeField, ProtoMember(3)] private Common.LinearTableFunction _jokerSeqToPriceCoeff = new Common.LinearTableFunction("Seq", "Price coeff.");
    [SerializeField, ProtoMember(4)] private int _doubleDropPrice;
    [SerializeField, ProtoMember(5)] private int _pveEnemyRepickPrice;

    public int lifeSeqLimit { get { return _lifeSeqLimit; } }
    public Common.LinearTableFunction lifeSeqToPriceCoeff { get { return _lifeSeqToPriceCoeff; } }
    public Common.LinearTableFunction jokerSeqToPriceCoeff { get { return _jokerSeqToPriceCoeff; } }
    public int doubleDropPrice { get { return _doubleDropPrice; } }
    public int pveEnemyRepickPrice { get { return _pveEnemyRepickPrice; } }

    public override void tryValidate()
    {
        clampL(ref _lifeSeqLimit, 0);
        clampL(ref _doubleDropPrice, 0);
        clampL(ref _pveEnemyRepickPrice, 0);
    }
}
