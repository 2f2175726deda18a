/*
 * Helpers for generating mission locations: a fixed mapping between settings and their three
 * terrains, the location size taken from current mission data, and the choice of a block layout
 * from an explicit list or from random-eligible layouts in storage. A static constructor also
 * gathers the ids of quests flagged for random use that no mission's quest line already contains.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using SharedTypes;
using System.Collections.ObjectModel;
using Common;

using Veltelix.BattleLogic;

namespace Ether {

	public static class LevelGenerator {
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(LevelGenerator));

		#region Parameters
		private static List<int> _randomQuests = new List<int>();

		/// <summary>
		/// Runs once on first use, so quests and missions must already be loaded into their
		/// storages by then.
		/// </summary>
		static LevelGenerator() {
			// load random quests
			HashSet<int> itemsInMissions = new HashSet<int>();
			foreach (var mission in StorageBase<GameMission>.Instance.Items) {
				foreach (var q in mission.questLine) 
					itemsInMissions.Add(q);
			}

			foreach (var quest in StorageBase<QuestData>.Instance.Items) {
				if (!quest.UseAsRandom) continue;

				int id = quest.Id;

				// Quests already in a mission's quest line are excluded even when they are flagged
				// UseAsRandom.
				if (!itemsInMissions.Contains(id))
					_randomQuests.Add(id);
			}
		}
		#endregion

		public static int getMinLocationTier() {

			return 1;
		}

		public static HashSet<TerrainType> getTerrains(SettingType setting) {
			switch(setting) {
			case(SettingType.VITAL):
				return new HashSet<TerrainType>{ TerrainType.GLADE, TerrainType.FOREST, TerrainType.LAKE};
			case(SettingType.KINET):
				return new HashSet<TerrainType>{ TerrainType.MOUNTAINS, TerrainType.ICE, TerrainType.SNOW};
			case(SettingType.CHAOT):
				return new HashSet<TerrainType>{ TerrainType.LAVA, TerrainType.FIELD, TerrainType.ROCK};
			}

			// Settings without a case, including MAX_VAL, map to a set holding only NONE.
			return new HashSet<TerrainType>{TerrainType.NONE};
		}

		/// <summary>
		/// Returns the first setting, in enum order, whose terrains contain the given one, or
		/// MAX_VAL. Because of the fallback set, NONE maps to the first setting without its own
		/// case.
		/// </summary>
		public static SettingType getSettingByTerrain(TerrainType terrain) {
			foreach(var setting in Enum.GetValues(typeof(SettingType))) {
				if(getTerrains((SettingType)setting).Contains(terrain)) {
					return (SettingType)setting;
				}
			}
			return SettingType.MAX_VAL;
		}

		private static bool _isRaceNativeForSetting(UnitRace race, SettingType setting) {
			return race == UnitRace.Vital && setting == SettingType.VITAL || race == UnitRace.Chaot && setting == SettingType.CHAOT || race == UnitRace.Kinet && setting == SettingType.KINET;
		}

		public static int getLocationMaxSize() {
			return UserData.CurrentMissionData.MaxSize;
		}

		/// <summary>
		/// Explicit layouts that exist take priority and are picked at random, regardless of
		/// lastLayoutId. Only when none of them exist does the method fall back to storage.
		/// </summary>
		public static LayoutData getBlockPreset(GameMission mission, ReadOnlyCollection<int> layouts, int lastLayoutId) {
			List<int> availableLayouts = new List<int>();
			foreach(var layoutId in layouts) {
				if(LayoutData.Exist(layoutId)) {
					availableLayouts.Add(layoutId);
				}
			}
			if(availableLayouts.Count > 0) {
				LayoutData layoutData = LayoutData.Get(availableLayouts[RandomStatic.Next(availableLayouts.Count)]);
				return layoutData;
			}

			// Walks back through previousMission to the main mission whose index bounds the layout
			// range. The loop expects the chain to reach a main mission.
			var m = mission;
			while (!m.isMainMission)
				m = m.previousMission;

			var list = new List<LayoutData>();
			foreach(LayoutData data in StorageBase<LayoutData>.Instance.Items) {
				if(
					data.Setting == mission.setting&& 
					data.Id!=lastLayoutId&&
					data.UseAsRandom&&
					data.FirstMissionIndex<=m.mainMissionIndex&&
					data.LastMissionIndex>=m.mainMissionIndex
					) {
					list.Add(data);
				}
			}
			// Returns null when no layout qualifies.
			return list.Count<=0 ? null : list[RandomStatic.Next(list.Count)];
		}
	}
}
