/*
 * Registers chest data as the Chests storage type, with an empty binary save path.
 */
using System;

[Serializable]
public class ChestStorage : StorageBase<ChestData>
{
	public override StorageType StorageType { get { return StorageType.Chests; } }
	public override string BinarySavePath { get { return string.Empty; } }
}
