/*
 * Loads the game's serialized data and its individual assets: unit prefabs and renders, buildings,
 * ability effects and sounds. Run does a one-time bulk load of serialized ScriptableObjects. It
 * follows a "_assets_paths" text list when one exists and otherwise loads the whole Serialized
 * resources folder. The per-asset loaders prefer GameCore's bundle loader for units, renders and
 * buildings. Without it they fall back to local paths, built from the constants below, through the
 * lazily cached ResourcesEx.
 */
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using Logic;

using Veltelix.Common;
using Veltelix.BattleLogic;

public static class DataLoader
{
    /// <summary>
    /// Resources-relative folder passed to Resources.LoadAll in Run; the per-name loads in Run
    /// build "Serialized/" + name themselves, so both must name the same folder.
    /// </summary>
    private const string DATA_STORAGE_FOLDER = "Serialized";
    private const string LOCALIZATION_FOLDER = DATA_STORAGE_FOLDER + "/Localization";
    private const string SerializedDataPath = "assets/resources/" + DATA_STORAGE_FOLDER + "/";

    public const string HOUSES_PATH = "bundled_resources/autobuild/models/modules/";
    public const string UNITS_PATH = "bundled_resources/prefabs/unit_prefabs/";
    public const string UNITS_RENDERS_PATH = "bundled_resources/textures/unit_renders/";
    public const string UNITS_RENDERS_EXT = ".png";
    public const string ABILITY_EFFECTS_PATH = "effects_library/abilities/effects/";
    public const string SOUNDS_PATH = "bundled_resources/sounds/";
    public const string UNITS_ICONS_PATH = "bundled_resources/interface/sd/textures/icons_creatures/";
    public const string ABILITIES_ICONS_PATH = "bundled_resources/interface/sd/textures/icon_skill/";

    private static Dictionary<string, UnityEngine.Object> LoadedUnits = new Dictionary<string, UnityEngine.Object>();
    private static Dictionary<string, UnityEngine.Object> LoadedHouses = new Dictionary<string, UnityEngine.Object>();
    private static Dictionary<string, UnityEngine.Object> LoadedEffects = new Dictionary<string, UnityEngine.Object>();

    /// <summary>
    /// Filled from GameCore on first access to ResourcesEx and kept afterwards; if GameCore returns
    /// null, the next access asks again.
    /// </summary>
    private static ResourcesEx m_resourcesEx = null;
    public static ResourcesEx ResourcesEx
    {
        get
        {
            if (m_resourcesEx == null)
            {
                m_resourcesEx = GameCore.getResourcesEx();
            }
            return m_resourcesEx;
        }
    }

    /// <summary>
    /// Set only at the end of a Run that gets past its checks; stays false when LoadAll returns
    /// null.
    /// </summary>
    public static bool IsDone { get; private set; }

    /// <summary>
    /// Passing force reloads even after an earlier completed run.
    /// </summary>
    public static void Run(bool force = false)
    {
        if (IsDone && !force)
        {
            return;
        }

        var timeBegin = Time.realtimeSinceStartup;

        List<string> assetsPaths = DataLoader.GetSerializedAssetsPaths();
        if (assetsPaths != null)
        {
            foreach (var name in assetsPaths)
            {
                // Names starting with "editor", in any letter case, are skipped in player builds
                // and loaded only inside the editor.
                if (!Application.isEditor && name.StartsWith("editor", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                // When GameDataManager.instance is absent, each name is looked up through
                // Resources only.
                var assetBundle = GameDataManager.instance == null ? null : GameDataManager.instance.assetBundle;
                UnityEngine.Object asset = null;
                if (assetBundle != null)
                {
                    asset = (assetBundle as AssetBundle).Load("Serialized/" + name, typeof(ScriptableObject));
                }
                // The && short-circuits, so Resources.Load is tried only when the bundle gave
                // nothing, and the error is logged only when both sources fail.
                if (asset == null && Resources.Load("Serialized/" + name, typeof(ScriptableObject)) == null)
                {
                    Debug.LogError(string.Format("Load asset '{0}' failed", name));
                }

                DebugUtils.Info.LogTaskMemoryUsage("After : " + name);
            }
        }
        else // default mechanism
        {
            // No path list was found, so everything under the Serialized resources folder is
            // loaded at once.
            var allData = Resources.LoadAll(DATA_STORAGE_FOLDER);
            if (allData == null)
            {
                Debug.LogError("Load data failed. Folder [" + Application.dataPath + "/Resources/Serialized] not exist");
                return;
            }
            else if (allData.Length == 0)
            {
                // An empty folder is logged as an error but, unlike the null case, still reaches
                // IsDone = true.
                Debug.LogError("Load data failed. Folder [" + Application.dataPath + "/Resources/Serialized] is empty");
            }
        }

        Debug.Log("DataLoader: complete at " + (Time.realtimeSinceStartup - timeBegin) + " seconds.");

        IsDone = true;
    }

    /// <summary>
    /// With a bundle loader present, the prefab comes from its creature resource under the same
    /// name; otherwise it comes from UNITS_PATH through Load, which returns null for an empty name.
    /// </summary>
    public static UnityEngine.Object LoadUnit(string prefabName)
    {
        UnityEngine.Object unit = null;
        if(GameCore.BundleLoader != null)
            unit = GameCore.BundleLoader._assetsLoader.GetCreaturesResource(prefabName).GetResourceObjectByName(prefabName);
        else
        {
            unit = Load(UNITS_PATH, prefabName);
        }

        return unit;
    }

    public static Texture2D LoadUnitRender(string textureName)
    {
		// In local-only mode the render is read from UNITS_RENDERS_PATH + textureName. Otherwise
		// it comes from the bundle creature resource, and the result is null when that resource is
		// not found or the object is not a Texture2D.
		if (ResourcesEx.useLocalLoadOnly)
		{
			return ResourcesEx.ExLoad(UNITS_RENDERS_PATH + textureName, typeof(Texture2D)) as Texture2D;
		}

        var remoteResource = GameCore.BundleLoader._assetsLoader.GetCreaturesResource(textureName);
        if (remoteResource == null)
        {
            return null;
        }

        return remoteResource.GetResourceObjectByName(textureName) as Texture2D;
    }

    /// <summary>
	/// Async Load
	/// </summary>
	/// <returns>AssetBundleRequest.asset or null</returns>
	public static AssetBundleRequest LoadUnitRenderAsync(string textureName)
	{
		// Local-only mode has no asynchronous path, so callers get null there and can use the
		// synchronous LoadUnitRender instead.
		if (ResourcesEx.useLocalLoadOnly)
		{
			return null;
		}

        var remoteResource = GameCore.BundleLoader._assetsLoader.GetCreaturesResource(textureName);
        if (remoteResource == null)
        {
            return null;
        }

        return remoteResource.GetAsyncResourceObjectByName(textureName, typeof(UnityEngine.Object));
	}

    public static Texture2D LoadUnitRender(string prefabName, UnitSkinType skinType)
    {
        string skinName = string.Empty;
        // Skin1, Skin2 and Skin3 map to the suffixes Common, Uncommon and Rare; any other value
        // keeps an empty suffix, so "Knight" with Skin2 gives "Knight_Uncommon" and an unmapped
        // value gives "Knight_".
        switch (skinType)
        {
            case UnitSkinType.Skin1:
                skinName = "Common";
                break;
            case UnitSkinType.Skin2:
                skinName = "Uncommon";
                break;
            case UnitSkinType.Skin3:
                skinName = "Rare";
                break;
        }

        var textureName = GetUnitRenderTextureName(prefabName, skinName);
        var unitRender = LoadUnitRender(textureName);
        return unitRender;
    }

	/// <summary>
	/// Async Load
	/// </summary>
	/// <returns>AssetBundleRequest.asset or null</returns>
	public static AssetBundleRequest LoadUnitRenderAsync(string prefabName, UnitSkinType skinType)
	{
        string skinName = string.Empty;
        // Same skin-to-suffix mapping as the synchronous overload; the two switches have to be
        // kept in step.
        switch (skinType)
        {
            case UnitSkinType.Skin1:
                skinName = "Common";
                break;
            case UnitSkinType.Skin2:
                skinName = "Uncommon";
                break;
            case UnitSkinType.Skin3:
                skinName = "Rare";
                break;
        }

        var textureName = GetUnitRenderTextureName(prefabName, skinName);
        return LoadUnitRenderAsync(textureName);
	}

    /// <summary>
    /// Joins with an underscore: ("Knight", "Rare") gives "Knight_Rare".
    /// </summary>
    public static string GetUnitRenderTextureName(string prefabName, string rarityName)
    {
        return string.Format("{0}_{1}", prefabName, rarityName);
    }

    /// <summary>
    /// Ability effects are always loaded locally from ABILITY_EFFECTS_PATH and never from the
    /// bundle loader.
    /// </summary>
    public static UnityEngine.Object LoadAbilityEffect(string prefabName)
    {
        UnityEngine.Object effect = null;
        effect = Load(ABILITY_EFFECTS_PATH, prefabName);

        return effect;
    }

    public static UnityEngine.Object LoadHouse(string prefabName)
    {
        UnityEngine.Object house = null;
        // Mirrors LoadUnit, but reads the bundle's building resource and falls back to
        // HOUSES_PATH.
        if(GameCore.BundleLoader != null)
            house = GameCore.BundleLoader._assetsLoader.GetBuildingResource(prefabName).GetResourceObjectByName(prefabName);
        else
        {
            house = Load(HOUSES_PATH, prefabName);
        }

        return house;
    }

    public static AudioClip LoadSound(string prefabName)
    {
        // The path is built as SOUNDS_PATH + name, so callers pass the bare
        // name without extension.
        UnityEngine.Object sound = ResourcesEx.ExLoad(SOUNDS_PATH + prefabName, typeof(AudioClip));
        if (sound == null)
        {
            Debug.LogWarning("Load prefab failed: " + SOUNDS_PATH + prefabName);
        }

        // The as-cast yields null both when nothing was found and when the loaded object is not an
        // AudioClip.
        return sound as AudioClip;
    }

    /// <summary>
    /// Shared local loader: it concatenates folder and name with no separator, so each path
    /// constant passed here ends with a slash.
    /// </summary>
    private static UnityEngine.Object Load(string path, string fileName)
    {
        // Null or empty names return null without a warning.
        if (string.IsNullOrEmpty(fileName))
        {
            return null;
        }

        UnityEngine.Object prefab = ResourcesEx.ExLoad(path + fileName);
        if (prefab == null)
        {
            Debug.LogWarning("Load prefab failed: " + path + fileName);
        }
        return prefab;
    }

    /// <returns>null - when default loading mechanism is activated</returns>
    public static List<string> GetSerializedAssetsPaths()
    {
        // The list is read only from Resources, not from an asset bundle; a missing list returns
        // null, which makes Run use its whole-folder load.
        var asset = Resources.Load("Serialized/_assets_paths") as TextAsset;
        if (asset == null)
        {
            return null;
        }

        var result = new List<string>();
        var reader = new StringReader(asset.text);
        var line = reader.ReadLine();
        while (line != null)
        {
            // Lines are trimmed only when they start or end with whitespace, so "  units  "
            // becomes "units" and an indented "// note" is still recognised as a comment below.
            if (line.Length > 0 && 
                (char.IsWhiteSpace(line[0]) || char.IsWhiteSpace(line[line.Length - 1])))
            {
                line = line.Trim();
            }
            // Blank lines and lines beginning with "//" are skipped; every other line is kept in
            // file order.
            if (line.Length == 0 || line.StartsWith("//"))
            {
                line = reader.ReadLine();
                continue;
            }

            result.Add(line);
            line = reader.ReadLine();
        }

        reader.Dispose();

        return result;
    }

    public static void CreateFileWithTextAssetPaths()
    {
    }

    private static void OnImportAssets(string[] importedAssets)
    {
    }
}
