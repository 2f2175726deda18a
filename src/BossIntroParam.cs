using System;

/// <summary>
/// Settings of the boss intro; no file reads any of them yet, so the group holds none.
/// </summary>
[Serializable]
public class BossIntroParam : GameParamBase
{
    public override void tryValidate()
    {
    }
}
