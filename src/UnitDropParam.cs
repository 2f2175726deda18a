using System;
using ProtoBuf;
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Creature drops from completed zones: the sizes of zones that drop, the pools and their chances,
/// and the creatures each episode unlocks.
/// </summary>
[Serializable, ProtoContract]
public class UnitDropParam : GameParamBase
{
    /// <summary>
    /// Smaller zones drop nothing.
    /// </summary>
    [SerializeField, ProtoMember(1)] private int _zoneMinSize;
    [SerializeField, ProtoMember(2)] private int _zoneMaxSize;
    /// <summary>
    /// Where in the mission's level range the dropped creature falls, by zone size.
    /// </summary>
    [SerializeField, ProtoMember(3)] private Common.LinearTableFunction _zoneSizeToLevelCoeff = new Common.LinearTableFunction("Zone size", "Level coeff.");
    [SerializeField, ProtoMember(4)] private Common.LinearTableFunction _zoneSizeToEtherCoeff = new Common.LinearTableFunction("Zone size", "Ether coeff.");
    /// <summary>
    /// Percent chances of the local and rare pools; the global pool gets the rest of 100.
    /// </summary>
    [SerializeField, ProtoMember(5)] private float _localPoolChance;
    [SerializeField, ProtoMember(6)] private float _rarePoolChance;
    /// <summary>
    /// How many episodes back the global pool reaches.
    /// </summary>
    [SerializeField, ProtoMember(7)] private int _globalPoolEpisodeTail;
    /// <summary>
    /// Percent.
    /// </summary>
    [SerializeField, ProtoMember(8)] private int _globalPoolLegendaryDropChance;
    /// <summary>
    /// The creatures each episode adds to the global pool, by episode index.
    /// </summary>
    [SerializeField, ProtoMember(9)] private List<SharedTypes.UnitDropConfiguration> _unlockedUnits = new List<SharedTypes.UnitDropConfiguration>();

    public int zoneMinSize { get { return _zoneMinSize; } }
    public int zoneMaxSize { get { return _zoneMaxSize; } }
    public Common.LinearTableFunction zoneSizeToLevelCoeff { get { return _zoneSizeToLevelCoeff; } }
    public Common.LinearTableFunction zoneSizeToEtherCoeff { get { return _zoneSizeToEtherCoeff; } }
    public float localPoolChance { get { return _localPoolChance; } }
    public float rarePoolChance { get { return _rarePoolChance; } }
    public int globalPoolEpisodeTail { get { return _globalPoolEpisodeTail; } }
    public int globalPoolLegendaryDropChance { get { return _globalPoolLegendaryDropChance; } }
    public ReadOnlyCollection<SharedTypes.UnitDropConfiguration> unlockedUnits { get { return _unlockedUnits.AsReadOnly(); } }

    public override void tryValidate()
    {
        clampL(ref _zoneMinSize, 0);
        clampL(ref _zoneMaxSize, _zoneMinSize);
        clamp(ref _localPoolChance, 0f, 100f);
        clamp(ref _rarePoolChance, 0f, 100f - _localPoolChance);
        clampL(ref _globalPoolEpisodeTail, 0);
        clamp(ref _globalPoolLegendaryDropChance, 0, 100);
        if (_unlockedUnits == null)
            _unlockedUnits = new List<SharedTypes.UnitDropConfiguration>();
    }
}
