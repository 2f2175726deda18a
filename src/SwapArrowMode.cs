public enum SwapArrowMode
{
    Hide = 0,
    GoodLeft = 1, // Направление.
    GoodRight = 2, // Направление.
    Good = 3,
    BadLeft = 4, // Направление.
    BadRight = 5, // Направление.
    Bad = 6
}
