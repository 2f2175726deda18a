using System;

/// <summary>
/// Single-bit values can be combined, for example Heal | ShieldAdd = 9.
/// </summary>
[Flags]
public enum CombatTextType
{
    Heal = 1, // Плюс лечение.
    Damage = 2, // Минус урон.
    PlaceHolder1 = 4,
    ShieldAdd = 8, // Синий плюс щит.
    ShieldRemove = 16, // Синий минус щит.
    ConditionAdd = 32, // Зелёный плюс состояние.
    ConditionRemove = 64, // Зелёный минус состояние.
    AutoAbility = 128,
    SpecialAbility = 256,
    AttackBonus = 512,
    PlaceHolder2 = 1024,
    HealthBonus = 2048,
    Absorb = 4096
}
