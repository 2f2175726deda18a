using System;
using ProtoBuf;
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Common metagame settings: the missions that unlock features, starting resources, the ether wind
/// cap and cooldown, and the drop penalties on a replayed mission.
/// </summary>
[Serializable, ProtoContract]
public class MgCommonParam : GameParamBase
{
    /// <summary>
    /// Completing this mission completes the tutorial.
    /// </summary>
    [SerializeField, ProtoMember(1)] private int _TutorialCompleteMissionId;
    [SerializeField, ProtoMember(2)] private int _ArenaTutorialMissionId;
    /// <summary>
    /// Until this mission is completed the back key minimizes the game; 0 or less turns that off.
    /// </summary>
    [SerializeField, ProtoMember(3)] private int _AndroidBackEnabledMissionId;
    [SerializeField, ProtoMember(4)] private int _etherWindUnlockMissionId;
    /// <summary>
    /// Ether wind regenerates only up to this amount.
    /// </summary>
    [SerializeField, ProtoMember(5)] private int _etherWindCap;
    /// <summary>
    /// Minutes per regenerated ether wind.
    /// </summary>
    [SerializeField, ProtoMember(6)] private float _etherWindCooldownMin;
    /// <summary>
    /// Damage bonus a buff building gives its race.
    /// </summary>
    [SerializeField, ProtoMember(7)] private int _BuildingDamageBonus;
    /// <summary>
    /// Share of the crystal drop chance lost on a replayed mission.
    /// </summary>
    [SerializeField, ProtoMember(8)] private float _crystalDropPenaltyOnReplay;
    /// <summary>
    /// The penalty never takes the chance below this.
    /// </summary>
    [SerializeField, ProtoMember(9)] private int _minCrystalDropChanceWithPenalty;
    [SerializeField, ProtoMember(10)] private float _etherWindDropPenaltyOnRepaly;
    [SerializeField, ProtoMember(11)] private int _minEtherWindDropChanceWithPenalty;
    /// <summary>
    /// Resources a new player starts with.
    /// </summary>
    [SerializeField, ProtoMember(12)] private int _strEther;
    [SerializeField, ProtoMember(13)] private int _strFriendPoints;
    [SerializeField, ProtoMember(14)] private int _strCrystals;
    [SerializeField, ProtoMember(15)] private int _strEtherWind;
    /// <summary>
    /// Location names offered to a new player.
    /// </summary>
    [SerializeField, ProtoMember(16)] private List<string> _predefLocations = new List<string>();

    public int TutorialCompleteMissionId { get { return _TutorialCompleteMissionId; } }
    public int ArenaTutorialMissionId { get { return _ArenaTutorialMissionId; } }
    public int AndroidBackEnabledMissionId { get { return _AndroidBackEnabledMissionId; } }
    public int etherWindUnlockMissionId { get { return _etherWindUnlockMissionId; } }
    public int etherWindCap { get { return _etherWindCap; } }
    public float etherWindCooldownMin { get { return _etherWindCooldownMin; } }
    public int BuildingDamageBonus { get { return _BuildingDamageBonus; } }
    public float crystalDropPenaltyOnReplay { get { return _crystalDropPenaltyOnReplay; } }
    public int minCrystalDropChanceWithPenalty { get { return _minCrystalDropChanceWithPenalty; } }
    public float etherWindDropPenaltyOnRepaly { get { return _etherWindDropPenaltyOnRepaly; } }
    public int minEtherWindDropChanceWithPenalty { get { return _minEtherWindDropChanceWithPenalty; } }
    public int strEther { get { return _strEther; } }
    public int strFriendPoints { get { return _strFriendPoints; } }
    public int strCrystals { get { return _strCrystals; } }
    public int strEtherWind { get { return _strEtherWind; } }
    public ReadOnlyCollection<string> predefLocations { get { return _predefLocations.AsReadOnly(); } }

    public override void tryValidate()
    {
        clampL(ref _etherWindCap, 0);
        clampL(ref _etherWindCooldownMin, 0);
        clamp(ref _crystalDropPenaltyOnReplay, 0f, 1f);
        clamp(ref _etherWindDropPenaltyOnRepaly, 0f, 1f);
        clamp(ref _minCrystalDropChanceWithPenalty, 0, 100);
        clamp(ref _minEtherWindDropChanceWithPenalty, 0, 100);
        clampL(ref _strEther, 0);
        clampL(ref _strFriendPoints, 0);
        clampL(ref _strCrystals, 0);
        clampL(ref _strEtherWind, 0);
        if (_predefLocations == null)
            _predefLocations = new List<string>();
    }
}
