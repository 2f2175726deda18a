namespace WorldGridSharedTypes
{
	/// <summary>
	/// Anything that stands on the world grid. An item covers Width cells to the right of its
	/// anchor and Height cells downwards from it.
	/// </summary>
	public interface IGridItem
	{
		GridItemType ItemType { get; }
		int Width { get; }
		int Height { get; }
	}
}
