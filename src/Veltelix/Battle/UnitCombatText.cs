/*
 * Turns one unit's battle events (abilities, heal, damage, death, absorb, condition changes, stat
 * bonuses) into floating combat text by choosing a BattleSettings.CombatText style and a string
 * and pushing both to a CombatTextSpawner. Nothing is shown until SetComponent supplies a spawner.
 * Most handlers also require this instance's Enabled flag and the global per-type switch;
 * OnPassiveAbility and OnAbsorb check only the spawner. The static constructor fills the static
 * text fields through TextStorage links before first use.
 */
namespace Veltelix.Battle
{
    using BattleLogic;
    using Common;

    public class UnitCombatText
    {
        private CombatTextSpawner m_spawner;

        [TextStorage.Link("battle_status_attack_name")]
        private static string s_attackText;
        [TextStorage.Link("battle_status_health_name")]
        private static string s_healthText;
        [TextStorage.Link("combat_text_absorb")]
        private static string s_absorbText;

        public UnitCombatText()
        {
        }

        static UnitCombatText()
        {
            TextStorage.CreateLinks(typeof(UnitCombatText));
        }

        private bool m_enabled = true;
        public bool Enabled { get { return m_enabled; } set { m_enabled = value; } }
        /// <summary>
        /// Both checks must pass before any handler pushes text.
        /// </summary>
        public bool HasComponent { get { return m_spawner != null && m_spawner.gameObject != null; } }

        public void SetComponent(CombatTextSpawner combatTextSpawner)
        {
            m_spawner = combatTextSpawner;
        }

        public void OnAutoAbility(string abilityName)
        {
            if (!IsEnabled(CombatTextType.AutoAbility) || !HasComponent)
                return;

            m_spawner.Push(BattleSettings.CombatText.AutoAbility, abilityName);
        }

        public void OnSpecialAbility(string abilityName)
        {
            if (!IsEnabled(CombatTextType.SpecialAbility) || !HasComponent)
                return;

            m_spawner.Push(BattleSettings.CombatText.SpecialAbility, abilityName);
        }

        /// <summary>
        /// Ignores both enabled flags; only a spawner is required.
        /// </summary>
        public void OnPassiveAbility(string abilityName)
        {
            if(HasComponent)
                m_spawner.Push(BattleSettings.CombatText.PassiveAbility, abilityName);
        }

        public void OnHeal(int value, HealInfo healInfo)
        {
            if (!IsEnabled(CombatTextType.Heal) || !HasComponent)
                return;

            var text = string.Format("+{0}", value);
            // A null healInfo counts as not charged; a value of 25 shows as "+25".
            var charged = healInfo != null ? healInfo.Charged : false;

            m_spawner.Push(!charged ? BattleSettings.CombatText.Heal : BattleSettings.CombatText.ChargeHeal, text);
        }

        public void OnDamage(int totalDamage, Damage damageInfo)
        {
            if (!IsEnabled(CombatTextType.Damage) || !HasComponent)
                return;

            var text = string.Empty;
            // Zero damage shows nothing, although the enabled check has already run.
            if (totalDamage == 0)
                return;
            text += "-" + totalDamage;

            if (damageInfo != null)
            {
                var charged = damageInfo.Charged;
                // Elements are tested in order Fire, Water, Earth, each needing a value above 0.1;
                // the first match sets the style. Example: Fire 0.05, Water 0.6 selects the Kinet
                // style. Null damageInfo gets the plain Damage style.
                if (damageInfo[UnitElement.Fire] > 0.1f)
                    m_spawner.Push(!charged ? BattleSettings.CombatText.DamageChaot : BattleSettings.CombatText.ChargeDamageChaot, text);
                else if (damageInfo[UnitElement.Water] > 0.1f)
                    m_spawner.Push(!charged ? BattleSettings.CombatText.DamageKinet : BattleSettings.CombatText.ChargeDamageKinet, text);
                else if (damageInfo[UnitElement.Earth] > 0.1f)
                    m_spawner.Push(!charged ? BattleSettings.CombatText.DamageVital : BattleSettings.CombatText.ChargeDamageVital, text);
                else
                    m_spawner.Push(!charged ? BattleSettings.CombatText.Damage : BattleSettings.CombatText.ChargeDamage, text);
            }
            else
                m_spawner.Push(BattleSettings.CombatText.Damage, text);
        }

        /// <summary>
        /// Uses the same style selection and the same Damage switch as OnDamage, but also shows
        /// "-0" when totalDamage is 0.
        /// </summary>
        public void OnDeath(int totalDamage, Damage damageInfo)
        {
            if (!IsEnabled(CombatTextType.Damage) || !HasComponent)
                return;

            var text = string.Empty;
            text += "-" + totalDamage;

            if (damageInfo != null)
            {
                var charged = damageInfo.Charged;
                if (damageInfo[UnitElement.Fire] > 0.1f)
                    m_spawner.Push(!charged ? BattleSettings.CombatText.DamageChaot : BattleSettings.CombatText.ChargeDamageChaot, text);
                else if (damageInfo[UnitElement.Water] > 0.1f)
                    m_spawner.Push(!charged ? BattleSettings.CombatText.DamageKinet : BattleSettings.CombatText.ChargeDamageKinet, text);
                else if (damageInfo[UnitElement.Earth] > 0.1f)
                    m_spawner.Push(!charged ? BattleSettings.CombatText.DamageVital : BattleSettings.CombatText.ChargeDamageVital, text);
                else
                    m_spawner.Push(!charged ? BattleSettings.CombatText.Damage : BattleSettings.CombatText.ChargeDamage, text);
            }
            else
                m_spawner.Push(BattleSettings.CombatText.Damage, text);
        }

        /// <summary>
        /// Ignores the enabled flags; does nothing when no spawner is attached.
        /// </summary>
        public void OnAbsorb(int value)
        {
            // Zero or negative values show nothing; the text has no sign.
            if (value <= 0 || !HasComponent)
                return;

            var text = value.ToString();

            m_spawner.Push(BattleSettings.CombatText.Absorb, text);
        }

        public void OnConditionAdd(UnitCondition condition)
        {
            if (!IsEnabled(CombatTextType.ConditionAdd) || !HasComponent)
                return;

            var conditionText = UnitConditionText.GetNameText(condition);

            // Might and Weakness show UnitConditionText.s_attackText in their own styles; every
            // other condition shows the name from GetNameText.
            if (condition == UnitCondition.Might)
                m_spawner.Push(BattleSettings.CombatText.Might, UnitConditionText.s_attackText);
            else if (condition == UnitCondition.Weakness)
                m_spawner.Push(BattleSettings.CombatText.Weakness, UnitConditionText.s_attackText);
            else
                m_spawner.Push(BattleSettings.CombatText.ConditionAdded, conditionText);

        }

        public void OnConditionRemove(UnitCondition condition)
        {
            if (!IsEnabled(CombatTextType.ConditionRemove) || !HasComponent)
                return;

            var conditionText = UnitConditionText.GetNameText(condition);

            m_spawner.Push(BattleSettings.CombatText.ConditionRemoved, conditionText);
        }

        public void OnAttackBonus(int value)
        {
            if (!IsEnabled(CombatTextType.AttackBonus) || !HasComponent)
                return;

            // Non-negative values get "+"; negatives carry their own "-". Example: 3 gives "+3"
            // and -2 gives "-2", each followed by the attack text.
            var text = string.Format("{0}{1} {2}", value < 0 ? string.Empty : "+", value, s_attackText);
            m_spawner.Push(BattleSettings.CombatText.ParamBonus, text);
        }

        public void OnHealthBonus(int value)
        {
            if (!IsEnabled(CombatTextType.HealthBonus) || !HasComponent)
                return;

            var text = string.Format("{0}{1} {2}", value < 0 ? string.Empty : "+", value, s_healthText);
            m_spawner.Push(BattleSettings.CombatText.ParamBonus, text);
        }


        /// <summary>
        /// Both the per-instance flag and the global per-type switch must be on.
        /// </summary>
        private bool IsEnabled(CombatTextType combatTextType)
        {
            return Enabled && BattleSettings.CombatText.IsEnabled(combatTextType);
        }
    }
}
