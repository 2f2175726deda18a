/*
 * Holds a unit before and after fusion; ExcellentFusion is true only when ExcellentExp is above
 * zero.
 */
using Veltelix.BattleLogic;

/// <summary>
/// Unit before/after fusion.
/// </summary>
public class FusionResult
{
	public UnitInstance UnitBefore;
    public UnitInstance UnitAfter;

    public int LevelDelta;
    public int ExcellentExp;
    public bool ExcellentFusion { get { return ExcellentExp > 0; } }
}
