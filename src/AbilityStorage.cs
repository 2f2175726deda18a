using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Veltelix.BattleLogic;

[System.Serializable]
public class AbilityStorage : StorageBase<AbilityData>
{
    public AbilityStorage() {}
    public override StorageType StorageType { get { return global::StorageType.Abilities; } }
    public override string BinarySavePath { get { return "../data/server/data/ability_data.bin"; } }

    [SerializeField] private List<ResourceBundlingConfig> m_iconConfigs = new List<ResourceBundlingConfig>();

    /// <summary>
    /// Empty names get no config; others get a new excluded config on first lookup, which changes
    /// the stored list. Passive ability icons share these configs.
    /// </summary>
    public static ResourceBundlingConfig GetIconConfig(string iconName)
    {
        if (string.IsNullOrEmpty(iconName)) return null;
        var self = Instance as AbilityStorage;
        ResourceBundlingConfig iconConfig = self.m_iconConfigs.Find(c => c.resourceName == iconName);
        if (iconConfig == null)
        {
            iconConfig = new ResourceBundlingConfig
            {
                resourceName = iconName,
                included = false,
            };
            self.m_iconConfigs.Add(iconConfig);
        }
        return iconConfig;
    }

    /// <summary>
    /// Returns the distinct effect prefab names that the active abilities of the given units spawn:
    /// caster and global effects, and the attack and hit effects of every main and additional
    /// action. Unknown units and empty ability slots add nothing.
    /// </summary>
    public static string[] GetEffectNames(int[] unitIds)
    {
        var names = new HashSet<string>();

        foreach (int unitId in unitIds)
        {
            UnitData unitData = UnitData.Get(unitId);
            if (unitData == null)
                continue;

            foreach (int abilityId in unitData.Abilities)
            {
                AbilityData data = AbilityData.Get(abilityId);
                if (data == null)
                    continue;

                names.Add(data.CasterEffect);
                names.Add(data.GlobalEffect);
                AddActionEffectNames(data.Actions, names);
                foreach (AdditionAbilityAction additional in data.AdditionalActions)
                    AddActionEffectNames(additional.Actions, names);
            }
        }

        names.RemoveWhere(string.IsNullOrEmpty);
        return names.ToArray();
    }

    private static void AddActionEffectNames(IEnumerable<AbilityAction> actions, HashSet<string> names)
    {
        foreach (AbilityAction action in actions)
        {
            names.Add(action.EffectAtk);
            names.Add(action.EffectHit);
        }
    }
}
