using System;
using ProtoBuf;

/// <summary>
/// Settings of the metagame's block generation; no file reads any of them yet, so the group holds
/// none.
/// </summary>
[Serializable, ProtoContract]
public class MgBlockGenParam : GameParamBase
{
    public override void tryValidate()
    {
    }
}
