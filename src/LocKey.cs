/// <summary>
/// Indexes of the keys a LocalizedLabel holds (its locKeys), for labels that show one of several
/// texts; index 0 is the label's default text (LocalizedLabel.LOC_IDX_DEFAULT).
/// </summary>
public static class LocKey
{
	/// <summary>Fusion preview level: the level alone.</summary>
	public static readonly int FUSION_LVL = LocalizedLabel.LOC_IDX_DEFAULT;

	/// <summary>Fusion preview level: the level and the levels the fusion adds.</summary>
	public static readonly int FUSION_PLUS_LVL = 1;
}
