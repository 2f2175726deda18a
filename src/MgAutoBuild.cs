using System;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// How the automatic building splits the blocks it has into zones.
/// </summary>
[Serializable, ProtoContract]
public class MgAutoBuild : GameParamBase
{
    /// <summary>
    /// Number of zones for a number of blocks.
    /// </summary>
    [SerializeField, ProtoMember(1)] private Common.LinearTableFunction _blocksToNumOfZones = new Common.LinearTableFunction("Blocks", "Zones");
    /// <summary>
    /// The second zone takes between these shares of all blocks.
    /// </summary>
    [SerializeField, ProtoMember(2)] private float _secondZoneMinC;
    [SerializeField, ProtoMember(3)] private float _secondZoneMaxC;

    public Common.LinearTableFunction blocksToNumOfZones { get { return _blocksToNumOfZones; } }
    public float secondZoneMinC { get { return _secondZoneMinC; } }
    public float secondZoneMaxC { get { return _secondZoneMaxC; } }

    public override void tryValidate()
    {
        clamp(ref _secondZoneMinC, 0f, 1f);
        clamp(ref _secondZoneMaxC, _secondZoneMinC, 1f);
    }
}
