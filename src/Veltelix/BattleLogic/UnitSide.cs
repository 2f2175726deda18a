/*
 * Names the two battle sides, Agressor (0) and Defender (1).
 */
namespace Veltelix.BattleLogic
{
    public enum UnitSide
    {
        Agressor,
        Defender,
    }
}
