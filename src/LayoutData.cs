/*
 * Holds one serialized layout: its id, setting, mission index range, name, world blocks and
 * whether it may be picked at random. It also converts terrain from one setting to another.
 * getModuleType sorts a terrain into one of three tiers, getTerrainType picks that tier's terrain
 * for a setting, and convertToSetting chains the two. GetWorldBlocksForSetting applies that chain
 * to all four corner terrains of every block. The static Get and Exist look layouts up in the
 * LayoutStorage singleton. Fields have no setters here, so their values come only from
 * serialization or the initializers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Common;
using ProtoBuf;
using SharedTypes;
using UnityEngine;
using static UserData;

[System.Serializable]
[ProtoContract]
public class LayoutData : IStorageData {
    /// <summary>
    /// The three tiers that each setting's terrains fall into, lowest first.
    /// </summary>
    public enum ModuleType {
        LOWER, MIDDLE, TOP
    }

	[SerializeField]
    private int m_id;
	[SerializeField]
    private SettingType m_setting;
	[SerializeField]
	private int m_firstMissionIndex;
	[SerializeField]
	private string m_name = string.Empty;
	[SerializeField]
	private List<WorldBlockInfo> m_worldBlocks = new List<WorldBlockInfo>();
	[SerializeField]
    private bool m_useAsRandom = true;
	[SerializeField]
	private int m_lastMissionIndex = 2147483647; //int.MaxValue

    /// <summary>
    /// Each of the nine listed terrains belongs to exactly one tier, three per tier; any other
    /// value, NONE included, falls back to LOWER. For example, SNOW gives MIDDLE.
    /// </summary>
    public static ModuleType getModuleType(TerrainType terrain) {
        switch (terrain) {
            case TerrainType.LAKE:
            case TerrainType.ICE:
            case TerrainType.LAVA:
                return ModuleType.LOWER;
            case TerrainType.GLADE:
            case TerrainType.SNOW:
            case TerrainType.FIELD:
                return ModuleType.MIDDLE;
            case TerrainType.FOREST:
            case TerrainType.MOUNTAINS:
            case TerrainType.ROCK:
                return ModuleType.TOP;
            default:
                return ModuleType.LOWER;
        }
    }

    /// <summary>
    /// CHAOT, KINET and VITAL each have one terrain per tier. Any other setting returns NONE, and
    /// so does a module value outside the three enum members, which reaches a break.
    /// </summary>
    public static TerrainType getTerrainType(SettingType setting, ModuleType module) {
        switch (setting) {
            case SettingType.CHAOT:
                switch (module) {
                    case ModuleType.LOWER:
                        return TerrainType.LAVA;
                    case ModuleType.MIDDLE:
                        return TerrainType.FIELD;
                    case ModuleType.TOP:
                        return TerrainType.ROCK;
                }
                break;
            case SettingType.KINET:
                switch (module) {
                    case ModuleType.LOWER:
                        return TerrainType.ICE;
                    case ModuleType.MIDDLE:
                        return TerrainType.SNOW;
                    case ModuleType.TOP:
                        return TerrainType.MOUNTAINS;
                }
                break;
            case SettingType.VITAL:
                switch (module) {
                    case ModuleType.LOWER:
                        return TerrainType.LAKE;
                    case ModuleType.MIDDLE:
                        return TerrainType.GLADE;
                    case ModuleType.TOP:
                        return TerrainType.FOREST;
                }
                break;
        }
        return TerrainType.NONE;
    }

    /// <summary>
    /// For example, FOREST converted to CHAOT goes FOREST → TOP → ROCK. Because unknown terrains
    /// fall back to LOWER, NONE converted to VITAL gives LAKE.
    /// </summary>
    public static TerrainType convertToSetting(TerrainType terrain, SettingType setting) {
        return getTerrainType(setting, getModuleType(terrain));
    }

    /// <summary>
    /// Delegates to the storage singleton; Exist reports whether that id is present before fetching
    /// it.
    /// </summary>
    public static LayoutData Get(int id) {
        return LayoutStorage.Instance.Get(id);
    }

    public static bool Exist(int id) {
        return LayoutStorage.Instance.Contains(id);
    }

	public int Id { get { return m_id; } }

	public string Name {get { return m_name; } }

    /// <summary>
    /// Always empty; layouts keep no description.
    /// </summary>
    public string Desc { get { return string.Empty; } }

	public SettingType Setting { get { return m_setting; } }

    public ReadOnlyCollection<WorldBlockInfo> WorldBlocks {
        get {
            // AsReadOnly wraps the live list, so callers cannot add or remove blocks but do see
            // later changes to it.
            return m_worldBlocks.AsReadOnly();
        }
    }

    public bool UseAsRandom { get { return m_useAsRandom; } }

	public int FirstMissionIndex { get { return m_firstMissionIndex; } }

	public int LastMissionIndex { get { return m_lastMissionIndex; } }

	/// <summary>
	/// Builds a new block for each stored one, keeping X and Y and converting the four corner
	/// terrains, so the stored layout is left unchanged. A new list is made on each call, and a
	/// layout with no blocks yields an empty collection.
	/// </summary>
	public ReadOnlyCollection<WorldBlockInfo> GetWorldBlocksForSetting(SettingType setting)
	{
			List<WorldBlockInfo> newBlocks = new List<WorldBlockInfo>();
			foreach(var block in WorldBlocks)
			{
				var newBlock = new WorldBlockInfo(block.X, block.Y, 
				   LayoutData.convertToSetting(block.p00, setting),
				   LayoutData.convertToSetting(block.p01, setting),
				   LayoutData.convertToSetting(block.p10, setting),
				   LayoutData.convertToSetting(block.p11, setting));
				newBlocks.Add(newBlock);
			}
            return newBlocks.AsReadOnly();
	}
}
