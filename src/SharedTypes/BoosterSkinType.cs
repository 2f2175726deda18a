/*
 * Lists six booster skins, from Wood (0) to Gold (5).
 */
namespace SharedTypes
{
    public enum BoosterSkinType
    {
        Wood,
        WoodIron,
        Iron,
        IronGold,
        GoldIron,
        Gold
    }
}
