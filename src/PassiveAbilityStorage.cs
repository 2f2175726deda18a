/*
 * Stores passive ability data saved at a fixed binary path. Through GetIconNames it lists the icon
 * sprites that belong to one resource bundle, taking names from every stored item and filtering
 * them by the icon config that AbilityStorage returns.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class PassiveAbilityStorage : StorageBase<PassiveAbilityData>
{
    public PassiveAbilityStorage() {}
    public override StorageType StorageType { get { return global::StorageType.PassiveAbilities; } }
    public override string BinarySavePath { get { return "../data/server/data/passive_ability_data.bin"; } }

    /// <summary>
    /// Gathers each distinct non-empty Icon and IconSmall name and drops names without a config. It
    /// keeps the included ones for the starting bundle and the rest for the additional bundle; any
    /// other bundling value yields an empty array. Array order follows HashSet enumeration and is
    /// not sorted.
    /// </summary>
    public static string[] GetIconNames(ResourceBundlingType bundling)
    {
        var passiveStorage = StorageBase<PassiveAbilityData>.Instance as PassiveAbilityStorage;

        var spriteNames = new HashSet<string>();
        var allSpriteNames = new HashSet<string>();
        foreach (var item in StorageBase<PassiveAbilityData>.Instance.Items)
        {
            if (!string.IsNullOrEmpty(item.Icon))
            {
                allSpriteNames.Add(item.Icon);
            }
            if (!string.IsNullOrEmpty(item.IconSmall))
            {
                allSpriteNames.Add(item.IconSmall);
            }
        }

        foreach (var spriteName in allSpriteNames)
        {
            var iconConfig = AbilityStorage.GetIconConfig(spriteName);
            if (iconConfig == null)
            {
                continue;
            }
            switch (bundling)
            {
                case ResourceBundlingType.StartingBundle:
                    if (iconConfig.included)
                    {
                        spriteNames.Add(spriteName);
                    }
                    break;
                case ResourceBundlingType.AdditionalBundle:
                    if (!iconConfig.included)
                    {
                        spriteNames.Add(spriteName);
                    }
                    break;
            }
        }
        return spriteNames.ToArray();
    }
}
