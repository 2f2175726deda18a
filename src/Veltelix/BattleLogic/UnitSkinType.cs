/*
 * Lists three unit skins, from Skin1 (0) to Skin3 (2).
 */
namespace Veltelix.BattleLogic
{
    public enum UnitSkinType
    {
        Skin1,
        Skin2,
        Skin3,
    }
}
