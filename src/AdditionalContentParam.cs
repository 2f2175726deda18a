using System;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// The additional creatures, loaded once the player is past a mission.
/// </summary>
[Serializable, ProtoContract]
public class AdditionalContentParam : GameParamBase
{
    [SerializeField, ProtoMember(1)] private int _loadContentAfterMissionId;

    public int loadContentAfterMissionId { get { return _loadContentAfterMissionId; } }

    public override void tryValidate()
    {
    }
}
