using System;
using ProtoBuf;

/// <summary>
/// Settings of the creatures' metagame bonuses; no file reads any of them yet, so the group holds
/// none.
/// </summary>
[Serializable, ProtoContract]
public class UnitMgBonusParam : GameParamBase
{
    public override void tryValidate()
    {
    }
}
