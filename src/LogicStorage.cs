/*
 * Specializes StorageBase for LogicData entries and reports StorageType.Logic as its storage kind.
 */
using Logic;

[System.Serializable]
public class LogicStorage : StorageBase<LogicData>
{
    public override StorageType StorageType
    {
        get
        {
            return StorageType.Logic;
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
