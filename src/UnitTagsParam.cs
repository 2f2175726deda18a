using System;
using ProtoBuf;

/// <summary>
/// Settings of the creatures' tags; no file reads any of them yet, so the group holds none.
/// </summary>
[Serializable, ProtoContract]
public class UnitTagsParam : GameParamBase
{
    public override void tryValidate()
    {
    }
}
