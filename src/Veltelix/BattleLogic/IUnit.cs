/*
 * Describes a battle unit: stats with bonuses, health changes with Killed and Wounded events,
 * abilities, conditions, reflected effects and its cell.
 */
namespace Veltelix.BattleLogic
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Handler for a unit's next glyph race, stored in the SetNextGlyphEvent property.
    /// </summary>
    public delegate void SetNextGlyphEventHandler(IUnit unit, UnitRace glyphRace);

    public interface IUnit
    {
        event UnitKilledEventHandler Killed;
        event UnitWoundedEventHandler Wounded;

        UnitData UnitData { get; }
		UnitVariation Variation { get; }

        int Health { get; }
        float NormalizedHealth { get; }
        int MaxHealth { get; }
        int Attack { get; }
        int AttackBase { get; }

        UnitChargeState Charge { get; set; }

        float AttackBonus { get; set; }
        float MaxHealthBonus { get; set; }
        float AutoAttackDamageBonus { get; set; }
        float DamageMultiplier { get; }

        UnitSide Side { get; }
        ICell Cell { get; }
        bool IsDead { get; }
        
        UnitStatusManager StatusManager { get; }

        Ability AutoAbility { get; }
        Ability SpecialAbility { get; }

        ReadOnlyCollection<PassiveAbility> PassiveAbilities { get; }
        ReadOnlyCollection<AbilityEffect> ReflectedEffects { get; }

        /// <summary>
        /// This is a plain property, not an event, so any caller can invoke it or overwrite it.
        /// Assigning with = drops any earlier handler.
        /// </summary>
        SetNextGlyphEventHandler SetNextGlyphEvent { get; set; }

        /// <summary>
        /// Heal and Damage take info objects and return an int. The Damage type passed here is the
        /// same one that Killed and Wounded handlers receive.
        /// </summary>
        int Heal(HealInfo healInfo);
        int Damage(Damage damageInfo);
        
        bool Resurrect();

        void SetDamageMultipliers(DamageMultipliers damageMultipliers);
        void SetNextGlyph(UnitRace glyphRace);

        void AddReflectedEffect(AbilityEffect effect);
        void ClearReflectedEffects();

        /// <summary>
        /// UnitCondition is a flags enum, so one argument can hold several condition bits at once.
        /// </summary>
        bool HasCondition(UnitCondition condition);
        bool SetCell(ICell cell);

        /// <summary>
        /// Three views of one UnitParam: the int base value, the int current value and the float
        /// bonus.
        /// </summary>
        int  GetUnitParamBase(UnitParam unitParam);
        int  GetUnitParam(UnitParam unitParam);
        float GetUnitParamBonus(UnitParam unitParam);

        void Dispose();
    }
}
