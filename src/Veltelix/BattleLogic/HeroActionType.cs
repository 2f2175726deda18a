/*
 * Lists the four kinds of hero action that IHeroAction reports.
 */
namespace Veltelix.BattleLogic
{
    public enum HeroActionType
    {
        AutoAbility,
        SpecialAbility,
        Swap,
        SkipTurn,
    }
}
