/*
 * Registers building data as the Buildings storage type, with an empty binary save path.
 */
using System;

[Serializable]
public class BuildingStorage : StorageBase<BuildingData>
{
	public override StorageType StorageType { get { return StorageType.Buildings; } }
	public override string BinarySavePath { get { return string.Empty; } }
}
