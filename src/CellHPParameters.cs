/// <summary>
/// How the cell health bar divides a value into sections: one section per HealthPerSection points,
/// rounded up, at least one.
/// </summary>
public static class CellHPParameters
{
    public const uint HealthPerSection = 100;

    /// <summary>
    /// Example: 250 gives 3 sections, 100 gives 1, 0 gives 1.
    /// </summary>
    public static int GetSectionsNumber(uint value)
    {
        uint sections = (value + HealthPerSection - 1) / HealthPerSection;
        return (int)System.Math.Max(1u, sections);
    }
}
