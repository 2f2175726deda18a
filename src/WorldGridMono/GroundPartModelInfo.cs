
/*
 * Pairs a ground model type with a block rotation, with value equality and a matching hash so it
 * can act as a dictionary or set key.
 */
namespace WorldGridMono{
	public class GroundPartModelInfo
	{
		public GroundPartModelInfo(GroundPartModelType modelType, WorldGridSharedTypes.BlockRotationType rotation)
		{
			ModelType = modelType;
			Rotation = rotation;
		}
		
		public GroundPartModelType ModelType { get; private set; }
		public WorldGridSharedTypes.BlockRotationType Rotation { get; private set; }
		
		public override bool Equals(object obj)
		{
			return obj is GroundPartModelInfo && Equals((GroundPartModelInfo)obj);
		}
		
		public bool Equals(GroundPartModelInfo other)
		{
			return ModelType == other.ModelType && Rotation == other.Rotation;
		}
		
		public override int GetHashCode()
		{
			// XOR of the two enum values; for example, (1, 2) and (2, 1) both hash to 3, and
			// Equals still tells them apart.
			return (int)ModelType ^ (int)Rotation;
		}
	}
}
