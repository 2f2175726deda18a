/// <summary>
/// Adds two public bitmap text fields to WowText's border placement.
/// </summary>
public class WowTextBonusBlocks : WowText
{
	public BitmapMeshText message;
	public BitmapMeshText numberOfBlocks;
}
