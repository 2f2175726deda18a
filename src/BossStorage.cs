/*
 * Registers boss records as the Bosses storage type and names the relative path of their binary
 * data file, which BossData reads through BossStorage.Instance.
 */
using System;

[System.Serializable]
public class BossStorage : StorageBase<BossData>
{
    private static readonly string SORT_BY_MISSION = "Sort By Mission";
    private static readonly string COLOR_MISSION = "Mission Settings";

    public override StorageType StorageType
    {
        get { return StorageType.Bosses; }
    }

    public override string BinarySavePath
    {
        get { return "../data/server/data/boss_data.bin"; }
    }
}
