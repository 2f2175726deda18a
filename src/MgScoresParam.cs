using System;
using ProtoBuf;

/// <summary>
/// Settings of the metagame's scores; no file reads any of them yet, so the group holds none.
/// </summary>
[Serializable, ProtoContract]
public class MgScoresParam : GameParamBase
{
    public override void tryValidate()
    {
    }
}
