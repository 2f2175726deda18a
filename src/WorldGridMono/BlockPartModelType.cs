/*
 * Lists six block part models numbered 0 to 5, from X1 to FULL.
 */
namespace WorldGridMono
{
    public enum BlockPartModelType
    {
        X1 = 0,
        QUAD,
        X2,
        SHORTS,
        X3,
        FULL,
    }
}
