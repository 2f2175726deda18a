/// <summary>
/// The frame rates the game asks for: a lower one on the metagame's map, where little moves, and a
/// higher one in battle. A device setting may change them.
/// </summary>
public static class FPSControl
{
    public static int fpsForMeta = 30;
    public static int fpsForBattle = 60;
}
