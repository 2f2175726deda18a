using System;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// How the metagame draws the next blocks to place (WorldGridLogic.WorldBlockGenerator).
/// </summary>
[Serializable, ProtoContract]
public class MgBlockGenParam : GameParamBase
{
    /// <summary>
    /// A free cell where a block would complete zones gets this many more draws for each such
    /// zone; every free cell is drawn once.
    /// </summary>
    [SerializeField, ProtoMember(1)] private int _closingZoneWeight = 1;
    /// <summary>
    /// A free quarter takes a terrain with weight one, plus this for each quarter the terrain
    /// has been placed fewer times than the most placed terrain.
    /// </summary>
    [SerializeField, ProtoMember(2)] private int _terrainBalanceWeight = 1;

    public int closingZoneWeight { get { return _closingZoneWeight; } }
    public int terrainBalanceWeight { get { return _terrainBalanceWeight; } }

    public override void tryValidate()
    {
        clampL(ref _closingZoneWeight, 0);
        clampL(ref _terrainBalanceWeight, 0);
    }
}
