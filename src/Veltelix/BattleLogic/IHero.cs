/*
 * Describes one side's hero: its mana, side and AI, and ability and swap use reported through
 * success and fail callbacks.
 */
namespace Veltelix.BattleLogic
{
    using System;

    public interface IHero
    {
        int Mana { get; set; }

        UnitSide Side { get; }
        HeroAi Ai { get; }

        /// <summary>
        /// Each use call returns a bool and also reports through onSuccess or onFail. Ability
        /// success passes an AbilityResult, while swap success passes a unit.
        /// </summary>
        bool UseAutoAbility(UnitPos casterPos, Action<AbilityResult> onSuccess, Action<IUnit> onFail);
        bool UseSpecialAbility(UnitPos casterPos, Action<AbilityResult> onSuccess, Action<IUnit> onFail);
        bool UseSwap(UnitPos currentUnitPos, UnitPos newUnitPos, Action<IUnit> onSuccess, Action<IUnit> onFail);

        bool ApplyReflectedEffects();

        void OnAutoAbilityUsed(AbilityResult abilityResult);
        void OnSpecialAbilityUsed(AbilityResult abiltiyResult);
    }
}
