using System;
using ProtoBuf;

/// <summary>
/// Settings of the metagame's encounters; no file reads any of them yet, so the group holds none.
/// </summary>
[Serializable, ProtoContract]
public class MgEncounterParam : GameParamBase
{
    public override void tryValidate()
    {
    }
}
