/*
 * Three unit sizes numbered 0-2, so they compare in ascending order.
 */
namespace Veltelix.Battle
{
    public enum UnitSize
    {
        Small = 0,
        Medium = 1,
        Big = 2,
    }
}
