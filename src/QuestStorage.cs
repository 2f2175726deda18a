/*
 * Registers quest data as the Quests storage type, with an empty binary save path.
 */
using System;
using Ether;

[Serializable]
public class QuestStorage : StorageBase<QuestData>
{
    public override StorageType StorageType
    {
        get
        {
            return StorageType.Quests;
        }
    }

    public override string BinarySavePath
    {
        get
        {
            return string.Empty;
        }
    }
}
