namespace Ether
{
    /// <summary>
    /// Index of a block's quarter in its terrain array, in the order the block takes them: P00 top
    /// left, P01 top right, P10 bottom left, P11 bottom right.
    /// </summary>
    public enum BlocksCoordinates
    {
        P00 = 0,
        P01 = 1,
        P10 = 2,
        P11 = 3
    }
}
