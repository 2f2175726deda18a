/*
 * Names the three slots on each side: Left (0), Center (1) and Right (2).
 */
namespace Veltelix.BattleLogic
{
    public enum UnitPos
    {
        Left,
        Center,
        Right,
    }
}
