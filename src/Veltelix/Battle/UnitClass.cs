/*
 * Two unit classes, Fighter (0, the default) and Tank (1).
 */
namespace Veltelix.Battle
{
    public enum UnitClass
    {
        Fighter = 0,
        Tank = 1,
    }
}
