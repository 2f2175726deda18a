using System;

/// <summary>
/// Settings of the symbols drawn in labels; no file reads any of them yet, so the group holds none.
/// </summary>
[Serializable]
public class LabelSymbolsParam : GameParamBase
{
    public override void tryValidate()
    {
    }
}
