/*
 * Registers store item data as the StoreItems storage type, with an empty binary save path.
 */
using System;
using Ether;

[Serializable]
public class StoreItemStorage : StorageBase<StoreItemData>
{
    public override StorageType StorageType
    {
        get
        {
            return StorageType.StoreItems;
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
