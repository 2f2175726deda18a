/*
 * Unit data storage that also keeps bundling settings: a Config per unit prefab with include and
 * per-skin flags, and a ResourceBundlingConfig per icon. The configs are serialized in lists, and
 * the prefab lookup dictionary is rebuilt from m_configs in OnEnable. The static helpers read the
 * storage singleton, create missing configs on demand, and return the unit ids, prefab names and
 * icon names those settings select.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class UnitStorage : StorageBase<UnitData>
{
    [Serializable]
    public class Config
    {
        [SerializeField] private string m_prefab = string.Empty;
        [SerializeField] private bool m_include;

        [SerializeField] private bool m_includeSkin1;

        [SerializeField] private bool m_includeSkin2;

        [SerializeField] private bool m_includeSkin3;

        public Config(string prefabName)
        {
            m_prefab = prefabName;
        }

        public string Prefab
        {
            get { return m_prefab; }
        }

        public bool Include
        {
            get { return m_include; }
            set { m_include = value; }
        }

        public bool IncludeSkin1
        {
            get { return m_includeSkin1; }
            set { m_includeSkin1 = value; }
        }

        public bool IncludeSkin2
        {
            get { return m_includeSkin2; }
            set { m_includeSkin2 = value; }
        }

        public bool IncludeSkin3
        {
            get { return m_includeSkin3; }
            set { m_includeSkin3 = value; }
        }

        /// <summary>
        /// Only the three handled skin types can be included; any other value reads as excluded.
        /// </summary>
        public bool IsSkinIncluded(Veltelix.BattleLogic.UnitSkinType skin)
        {
            switch (skin)
            {
                case Veltelix.BattleLogic.UnitSkinType.Skin1:
                    return IncludeSkin1;
                case Veltelix.BattleLogic.UnitSkinType.Skin2:
                    return IncludeSkin2;
                case Veltelix.BattleLogic.UnitSkinType.Skin3:
                    return IncludeSkin3;
                default:
                    return false;
            }
        }
    }

    [SerializeField] private List<Config> m_configs = new List<Config>();

    # region General

    public override StorageType StorageType
    {
        get { return global::StorageType.Units; }
    }

    public override string BinarySavePath
    {
        get { return "../data/server/data/unit_data.bin"; }
    }

    #endregion

    #region Config

    /// <summary>
    /// Not serialized. It is filled in OnEnable and extended by GetPrefabConfig, which adds each
    /// new config here and to m_configs together.
    /// </summary>
    private Dictionary<string, Config> m_configsByPrefab = new Dictionary<string, Config>();

    /// <summary>
    /// Returns the stored config. For a prefab name found in unit data it creates one with all
    /// flags false and registers it in both collections. Names found in neither return null.
    /// </summary>
    public static Config GetPrefabConfig(string prefabName)
    {
        Config prefabConfig = null;

        UnitStorage store = Instance as UnitStorage;

        if (!store.m_configsByPrefab.TryGetValue(prefabName, out prefabConfig) &&
            UnitStorage.GetPrefabNames(false).Contains(prefabName))
        {
            prefabConfig = new Config(prefabName);
            store.m_configs.Add(prefabConfig);
            store.m_configsByPrefab.Add(prefabName, prefabConfig);
        }

        return prefabConfig;
    }

    public static int[] GetUnitsIds(bool includedOnly = false)
    {
        UnitStorage store = Instance as UnitStorage;

        List<int> units = new List<int>();

        foreach (UnitData data in StorageBase<UnitData>.Instance.Items)
        {
            if (includedOnly)
            {
                Config prefabConfig = null;

                store.m_configsByPrefab.TryGetValue(data.Prefab, out prefabConfig);

                // A unit whose prefab has no config counts as included.
                if (prefabConfig == null || prefabConfig.Include)
                    units.Add(data.Id);
            }
            else
            {
                units.Add(data.Id);
            }
        }

        return units.ToArray();
    }

    /// <summary>
    /// Returns distinct names. The fixed prefab name is added before the loop, so the result is
    /// never empty.
    /// </summary>
    public static string[] GetPrefabNames(bool includedOnly = false)
    {
        UnitStorage store = Instance as UnitStorage;

        HashSet<string> names = new HashSet<string>();

        //Обязательный префаб для плашек ордера и для поинтеров в кампании
        names.Add("eo_army_chest_bind");

        foreach (UnitData data in StorageBase<UnitData>.Instance.Items)
        {
            if (string.IsNullOrEmpty(data.Prefab))
                continue;

            if (includedOnly)
            {
                Config prefabConfig = null;

                store.m_configsByPrefab.TryGetValue(data.Prefab, out prefabConfig);

                if (prefabConfig == null || prefabConfig.Include)
                    names.Add(data.Prefab);

                // The AnimPlayer ReferenceName is added whenever the prefab loads with that
                // component, independently of the prefab's own Include flag.
                var prefabGo = DataLoader.LoadUnit(data.Prefab) as GameObject;

                AnimPlayer anim = prefabGo != null ? prefabGo.GetComponent<AnimPlayer>() : null;

                if (anim != null && !string.IsNullOrEmpty(anim.ReferenceName))
                {
                    names.Add(anim.ReferenceName);
                }
            }
            else
            {
                
                names.Add(data.Prefab);
            }
        }

        return names.ToArray();
    }

    [SerializeField] private List<ResourceBundlingConfig> m_iconConfigs = new List<ResourceBundlingConfig>();

    /// <summary>
    /// Lookup with a side effect: a name seen for the first time gets a new config with included
    /// set to false, stored in m_iconConfigs. Null or empty names return null.
    /// </summary>
    public static ResourceBundlingConfig GetIconConfig(string iconName)
    {
        if (string.IsNullOrEmpty(iconName)) return null;
        var self = Instance as UnitStorage;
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

    public static string[] GetIconNames(ResourceBundlingType bundling)
    {
        UnitStorage store = Instance as UnitStorage;

        HashSet<string> names = new HashSet<string>();

        foreach (UnitData data in StorageBase<UnitData>.Instance.Items)
        {
            if (string.IsNullOrEmpty(data.Icon))
                continue;

            // Calling GetIconConfig here registers a config for every unit icon.
            var iconConfg = GetIconConfig(data.Icon);

            if (iconConfg == null) continue;

            // The two bundle types split icons by the included flag, so each icon lands in exactly
            // one of them, and new icons fall into the additional bundle. Any other bundling value
            // adds nothing.
            switch (bundling)
            {
                case ResourceBundlingType.StartingBundle:
                    // если условие истинно - включаем
                    if (iconConfg.included)
                    {
                        names.Add(data.Icon);
                    }
                    break;
                case ResourceBundlingType.AdditionalBundle:
                    // если условие ложно - включаем
                    if (!iconConfg.included)
                    {
                        names.Add(data.Icon);
                    }
                    break;
            }

            
        }

        return names.ToArray();
    }

    #endregion

    protected override void OnEnable()
    {
        base.OnEnable();

        m_configsByPrefab.Clear();

        foreach (Config cfg in m_configs)
        {
            // Dictionary.Add throws if two configs share a prefab name.
            m_configsByPrefab.Add(cfg.Prefab, cfg);
        }
    }
}
