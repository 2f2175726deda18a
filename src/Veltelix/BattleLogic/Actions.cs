/*
 * Defines whom a battle action targets and what it does, both with hand-set numbers grouped in
 * bands.
 */
namespace Veltelix.BattleLogic
{
    #region Abilities

    using Veltelix.Common;

    /// <summary>
    /// Targets are banded by tens: 0 to 3 are whole groups, the 10s pick by health, the 20s pick at
    /// random, 30 is predefined, the 40s are neighbours and the 50s are cells.
    /// </summary>
    public enum ActionTarget
    {
        Default = 0,
        All = 1,
        AllCells = 2,
        AllExceptCaster = 3,

        MinHealth = 10,
        MaxHealth = 11,

        Random = 20,
        RandomCell = 21,
        RandomExceptCaster = 23,

        Predefined = 30,

        DefaultAndLeft = 40,
        DefaultAndRight = 41,
        LeftAndRight = 42,
        Left = 43,
        Right = 44,

        CellLeft = 50,
        CellCenter = 51,
        CellRight = 52,
        CellLeftAndCenter = 53,
        CellRightAndCenter = 54,
    }

    /// <summary>
    /// Values are not ascending: TrueDamage (110) comes before ConditionAdd (40). This type shares
    /// its name with Logic.ActionType, so code that imports both namespaces must qualify it.
    /// </summary>
    public enum ActionType
    {
        Damage = 0,
        Heal = 1,
        Kill = 4,
        AttackBonus = 5,
        HealthBonus = 7,

        TrueDamage = 110,

        ConditionAdd = 40,
        ConditionRemove = 41,

        RemoveGlyph = 53,
        AddGlyphMark = 55,
    }
    #endregion Abilities
}
