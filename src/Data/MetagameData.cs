/*
 * Holds the metagame map's presentation data as a Unity ScriptableObject asset, and keeps one
 * loaded data asset and one music asset in static fields. Loading turns a setting, and for music a
 * pack type, into a pack name. It first asks Resources for a reference asset named
 * packs/<name>_ref and scans its resources list for the wanted type; if nothing is found it loads
 * bundled_resources/packs/<name> instead. The two load-all methods clear both static references
 * before loading data and then music. Instance getters resolve prefabs, materials and effects by
 * terrain, block set, block model type and rotation, and pick among prefab variants at random or
 * by weight.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Logger;
using UnityEngine;

using Audio;

namespace Data
{
	public class MetagameData : ScriptableObject
	{
		/// <summary>
		/// Shared by the static loaders and by the nested terrain, block set and ground classes,
		/// which log through this enclosing-class field; AmbientEffect declares its own.
		/// </summary>
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(MetagameData));

		//***************static example***************************************************
		public static readonly string BUNDLED_RESOURCES_PACKS_PATH = "bundled_resources/packs";
		/// <summary>
		/// Prefix for the reference lookup, always followed by the pack name and a "_ref" suffix;
		/// the bundled path above is used only by the _loadAsset fallback.
		/// </summary>
		public static readonly string RESOURCES_PACKS_PATH = "packs";
		/// <summary>
		/// Each name is joined to one of the two folder constants; for example, VITAL with Normal
		/// music gives packs/mg_vital_music_pack_ref for the reference and
		/// bundled_resources/packs/mg_vital_music_pack for the fallback.
		/// </summary>
		public static readonly string VITAL_PACK_NAME				= "mg_vital_pack";
		public static readonly string VITAL_MUSIC_PACK_NAME			= "mg_vital_music_pack";
		public static readonly string VITAL_XMAS_MUSIC_PACK_NAME	= "mg_vital_xmas_music_pack";
		public static readonly string VITAL_MISSION_MAP_MUSIC_PACK_NAME = "mg_vital_mission_map_music_pack";
		public static readonly string KINET_PACK_NAME				= "mg_kinet_pack";
		public static readonly string KINET_MUSIC_PACK_NAME			= "mg_kinet_music_pack";
		public static readonly string KINET_XMAS_MUSIC_PACK_NAME	= "mg_kinet_xmas_music_pack";
		public static readonly string KINET_MISSION_MAP_MUSIC_PACK_NAME	= "mg_kinet_mission_map_music_pack";
		public static readonly string CHAOT_PACK_NAME				= "mg_chaot_pack";
		public static readonly string CHAOT_MUSIC_PACK_NAME			= "mg_chaot_music_pack";
		public static readonly string CHAOT_MISSION_MAP_MUSIC_PACK_NAME	= "mg_chaot_mission_map_music_pack";
		/// <summary>
		/// Fallback loader: builds bundled_resources/packs/&lt;name&gt; and loads it through
		/// ResourcesEx. The "as T" cast turns a missing asset or one of another type into null,
		/// which is logged and returned instead of thrown.
		/// </summary>
		private static T _loadAsset<T>(string name) where T : ScriptableObject
		{
			string path = string.Format("{0}/{1}", BUNDLED_RESOURCES_PACKS_PATH, name);
			T asset = null;
			asset = ResourcesEx.Load(path, typeof(T)) as T;
			if (asset == null)
				_log.Error("Couldn't load asset at {0}", path);
			return asset;
		}



		/// <summary>
		/// Chooses the pack name by pack type, then by setting. It tries the reference asset first
		/// and the bundled fallback second. The result is isMusicLoaded, which reflects
		/// _musicInstance after the call; this method never resets that field, so a value left from
		/// an earlier load still counts unless clearDataReference ran first.
		/// </summary>
		public static bool loadMusic(SharedTypes.SettingType setting, MusicPackType packType)
		{
			string name = string.Empty;
			switch (packType)
			{
				case MusicPackType.Normal:
					switch (setting)
					{
						case SharedTypes.SettingType.VITAL:
							name = VITAL_MUSIC_PACK_NAME;
							break;
						case SharedTypes.SettingType.KINET:
							name = KINET_MUSIC_PACK_NAME;
							break;
						case SharedTypes.SettingType.CHAOT:
							name = CHAOT_MUSIC_PACK_NAME;
							break;
					}
					break;
				case MusicPackType.MissionMap:
					switch (setting)
					{
						case SharedTypes.SettingType.VITAL:
							name = VITAL_MISSION_MAP_MUSIC_PACK_NAME;
							break;
						case SharedTypes.SettingType.KINET:
							name = KINET_MISSION_MAP_MUSIC_PACK_NAME;
							break;
						case SharedTypes.SettingType.CHAOT:
							name = CHAOT_MISSION_MAP_MUSIC_PACK_NAME;
							break;
					}
					break;
			}
			
			// For example, KINET with MissionMap gives packs/mg_kinet_mission_map_music_pack_ref.
			string path = string.Format("{0}/{1}_ref", RESOURCES_PACKS_PATH, name);
			ResourcePackReference reference = Resources.Load(path, typeof(ResourcePackReference)) as ResourcePackReference;
			if (reference != null)
			{
				// Every MusicResources entry overwrites the field, so with several matches the
				// last one in the list wins; entries of other types are ignored.
				foreach (UnityEngine.Object obj in reference.resources)
				{
					if (obj is MusicResources)
					{
						_musicInstance = obj as MusicResources;
					}
				}
			}
			// The bundled fallback runs only while the field is still null, so a match found in
			// the reference list, or an earlier value, skips it.
			if (_musicInstance == null)
				_musicInstance = _loadAsset<MusicResources>(name);
			return isMusicLoaded;
		}


		/// <summary>
		/// Same two-step lookup as loadMusic, with one pack per setting and MetagameData as the
		/// wanted type; the result is isDataLoaded after the call.
		/// </summary>
		public static bool loadMgData(SharedTypes.SettingType setting)
		{
			string name = string.Empty;
			switch (setting)
			{
				case SharedTypes.SettingType.VITAL:
					name = VITAL_PACK_NAME;
					break;
				case SharedTypes.SettingType.KINET:
					name = KINET_PACK_NAME;
					break;
				case SharedTypes.SettingType.CHAOT:
					name = CHAOT_PACK_NAME;
					break;
			}
			
			string path = string.Format("{0}/{1}_ref", RESOURCES_PACKS_PATH, name);
			ResourcePackReference reference = Resources.Load(path, typeof(ResourcePackReference)) as ResourcePackReference;
			if (reference != null)
			{
				foreach (UnityEngine.Object obj in reference.resources)
				{
					// As with music, the last MetagameData found in the list is the one kept.
					if (obj is MetagameData)
					{
						_instance = obj as MetagameData;
					}
				}
			}
			// Reached when there was no reference asset or no matching entry in it, and no earlier
			// instance.
			if (_instance == null)
				_instance = _loadAsset<MetagameData>(name);
			return isDataLoaded;
		}



		/// <summary>
		/// A null mission returns false before anything is cleared, so data already loaded stays in
		/// place.
		/// </summary>
		public static bool loadAllDataForMission(GameMission mission)
		{
			if (mission == null)
			{
				return false;
			}
			// Clearing first matters because both loaders skip their fallback when a field is
			// already set; without it, packs from a previous setting would be reported as loaded.
			// The && means music is not tried when the data pack fails.
			clearDataReference();
			return loadMgData(mission.setting) && loadMusic(mission.setting, MusicPackType.Normal);
		}

		/// <summary>
		/// Same sequence as loadAllDataForMission, with the setting fixed to VITAL.
		/// </summary>
		public static bool loadAllDataForFirstTutorial()
		{
			clearDataReference();
			return loadMgData(SharedTypes.SettingType.VITAL) && loadMusic(SharedTypes.SettingType.VITAL, MusicPackType.Normal);
		}

		/// <summary>
		/// The references are dropped before UnloadUnusedAssets is called, so the assets they held
		/// are no longer referenced from here and can be released by that unload.
		/// </summary>
		public static void clearDataReference()
		{
			_instance = null;
			_musicInstance = null;
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// True once loadMgData has found an asset, and false again after clearDataReference.
		/// </summary>
		public static bool isDataLoaded
		{
			get { return _instance != null; }
		}

		public static bool isMusicLoaded
		{
			get { return _musicInstance != null; }
		}
		
		/// <summary>
		/// Null until loadMgData succeeds; all instance getters below are reached through this
		/// object.
		/// </summary>
		public static MetagameData data
		{
			get { return _instance; }
		}

		public static MusicResources musicData
		{
			get { return _musicInstance; }
		}

		//******************************************************************************
		[Serializable]
		public class EoCameraParameters
		{
			/// <summary>
			/// The serialized defaults apply until the asset overrides them; only getters are
			/// exposed, so runtime code reads these values but cannot change them.
			/// </summary>
			[SerializeField] private float _localZAngle = 0.0f;

			[SerializeField] private float _vertAngle	= 65.0f;
			[SerializeField] private float _horzAngle	= 35.0f;

			/// <summary>
			/// Default center start position is (33.5, 0, 23) unless the asset sets another value.
			/// </summary>
			[SerializeField] private Vector3 _centerStartPos = new Vector3(33.5f, 0.0f, 23.0f);

			public float vertAngle	{ get { return _vertAngle; } }
			public float horzAngle	{ get { return _horzAngle; } }
			public float localZAngle{ get { return _localZAngle; } }

			public Vector3 centerStartPos { get { return _centerStartPos; } }
		}

		/// <summary>
		/// Returns the asset's own parameter object, not a copy.
		/// </summary>
		public EoCameraParameters getCameraParameters()
		{
			return _cameraParams;
		}

		/// <summary>
		/// Проверка - есть ли данные о биоме
		/// </summary>
		public bool isTerrainDefined(SharedTypes.TerrainType terrain)
		{
			// Linear search by terrain; unlike getTerrainData, a miss only returns false and logs
			// nothing.
			return _terrains.Find(item => item.terrain == terrain) != null;
		}

		/// <summary>
		/// Получить данные о биоме
		/// </summary>
		public WorldBlockTerrain getTerrainData(SharedTypes.TerrainType terrain)
		{
			// With duplicate terrain entries, List.Find returns the first one. A miss is logged
			// here, so the callers below just pass the null on.
			WorldBlockTerrain data = _terrains.Find(item => item.terrain == terrain);
			if (data == null)
			{
				_log.Error("Couldn't find data for terrain {0}", terrain);
				return null;
			}

			return data;
		}

		/// <summary>
		/// Получить список эффектов ландшафта
		/// </summary>
		public List<AmbientEffectLayer> getEffects(SharedTypes.TerrainType terrain, bool valentineEvent)
		{
			// Returns null when the terrain is missing. Otherwise it returns a new list each call,
			// filtered by the event flag.
			WorldBlockTerrain data = getTerrainData(terrain);
			if (data == null)
			{
				return null;
			}

			List<AmbientEffectLayer> effects = new List<AmbientEffectLayer>();
			for (int i = 0; i < data.effects.Count; i++)
			{
				AmbientEffectLayer item = data.effects[i];
				// NotEvent layers are dropped when valentineEvent is true, and OnlyEvent layers
				// when it is false; Both layers are always kept. For example, with valentineEvent
				// false and layers [NotEvent, OnlyEvent, Both], the result holds the first and
				// third.
				switch (item.valentineEvent)
				{
					case AmbientEffectLayer.ValentineEvent.NotEvent:
						if (valentineEvent)
						{
							continue;
						}
						break;
					case AmbientEffectLayer.ValentineEvent.OnlyEvent:
						if (!valentineEvent)
						{
							continue;
						}
						break;

				}
				// Each kept layer is deep-copied, with its effect list copied too, so callers can
				// edit the result without touching the asset.
				effects.Add(item.getCopy());
			}
			return effects;
		}
		/// <summary>
		/// Получить эффект для острова, при заполнении
		/// </summary>
		public GameObject getZoneCompletionEffect(SharedTypes.TerrainType terrain)
		{
			// This and the following per-terrain getters share one pattern: look up the terrain
			// entry, return null if it is missing (already logged), and otherwise return the
			// matching serialized field as stored.
			WorldBlockTerrain data = getTerrainData(terrain);
			if (data == null)
			{
				return null;
			}
			return data.completeEffect;
		}

		/// <summary>
		/// Получить звук для острова, при заполнении
		/// </summary>
		public Sound getZoneCompletionSound(SharedTypes.TerrainType terrain)
		{
			WorldBlockTerrain data = getTerrainData(terrain);
			if (data == null)
			{
				return null;
			}
			return data.completeSound;
		}

		/// <summary>
		/// Получить эффект спавна юнита
		/// </summary>
		public GameObject getUnitBubbleSpawnEffect(SharedTypes.TerrainType terrain)
		{
			WorldBlockTerrain data = getTerrainData(terrain);
			if (data == null)
			{
				return null;
			}
			return data.unitBubbleSpawnEffect;
		}

		/// <summary>
		/// Rare, promo and ether wind variants each read their own per-terrain field and follow the
		/// same null rule.
		/// </summary>
		public GameObject getRareUnitBubbleSpawnEffect(SharedTypes.TerrainType terrain)
		{
			WorldBlockTerrain data = getTerrainData(terrain);
			if (data == null)
			{
				return null;
			}
			return data.rareUnitBubbleSpawnEffect;
		}

		public GameObject getPromoUnitBubbleSpawnEffect(SharedTypes.TerrainType terrain)
		{
			WorldBlockTerrain data = getTerrainData(terrain);
			if (data == null)
			{
				return null;
			}
			return data.promoUnitBubbleSpawnEffect;
		}

		public GameObject getEtherWindUnitBubbleSpawnEffect(SharedTypes.TerrainType terrain)
		{
			WorldBlockTerrain data = getTerrainData(terrain);
			if (data == null)
			{
				return null;
			}
			return data.etherWindUnitBubbleSpawnEffect;
		}

		/// <summary>
		/// Получить префаб участка
		/// </summary>
		public WorldBlockObject getWorldBlock(SharedTypes.TerrainType terrain, WorldGridMono.BlockPartModelType blockType, WorldBlockTerrain.BlockSet set, WorldGridSharedTypes.BlockRotationType rotation)
		{
			// The lookup runs through four levels: terrain entry, block set (inactive, active or
			// pattern), block model type, then rotation. A missing level anywhere gives null, and
			// only some of those misses are logged.
			WorldBlockTerrain data = getTerrainData(terrain);
			if (data == null)
			{
				return null;
			}

			return data.getWorldBlockPrefab(blockType, set, rotation);
		}

		/// <summary>
		/// Получить префаб основания
		/// </summary>
		public MetagameObject getGroundModule(WorldGridMono.GroundPartModelType groundType, WorldGridSharedTypes.BlockRotationType rotation)
		{
			// Ground modules are not per terrain; one table serves all terrains.
			return _groundModules.getPrefab(groundType, rotation);
		}

		/// <summary>
		/// Получить префаб здания
		/// </summary>
		public GameObject getBuilding(string name)
		{
			// The Unity bool check skips null or destroyed entries. Names are compared exactly,
			// and the first match in list order wins.
			foreach (GameObject prefab in _buildings)
			{
				if (prefab && prefab.name == name)
				{
					return prefab;
				}
			}
			return null;
		}

		/// <summary>
		/// Контур участка для открытого переходника
		/// </summary>
		public MetagameObject getPatternOutline(WorldGridMono.BlockPartModelType blockType)
		{
			// Rotation is always NONE here, so only the default slot of each rotations group in
			// _patternOutline is used.
			return _patternOutline.getPrefab(blockType, WorldGridSharedTypes.BlockRotationType.NONE);
		}

		/// <summary>
		/// Получить префаб 
		/// </summary>
		public GameObject getPrefab(WorldGridSharedTypes.OutlineBlockType blockType)
		{
			// Tries the basic outline table first, then the additional one.
			return _outline.getPrefab(blockType);
		}
		public GameObject getPrefab(MetagameObjectType objectType)
		{
			// Each listed type maps to its own pool and returns a random variant; any other type
			// returns null.
			switch (objectType)
			{
				case MetagameObjectType.BlockAvailablePos:
					return _availableBlock.getRandom();
				case MetagameObjectType.BlockAvailablePosOneStep:
					return _availableOnePosBlock.getRandom();
				case MetagameObjectType.BlockAvailableBreaksPattern:
					return _availableBlockBreaksPattern.getRandom();
				case MetagameObjectType.BlockAvailableQuestProgress:
					return _availableBlockQuestProgress.getRandom();
				case MetagameObjectType.BlockPhantom:
					return _phantomBlock.getRandom();
				case MetagameObjectType.BlockLastPhantom:
					return _lastBlockPhantom.getRandom();
			}
			return null;
		}



		/// <summary>
		/// Получить префаб пула объектов
		/// </summary>
		public ObjectPool getPoolerPrefab()
		{
			return _objectPool;
		}

		/// <summary>
		/// Получить список названий состояний погоды
		/// </summary>
		public List<string> getWeatherList()
		{
			// Names are listed in _weatherStates order, in a new list each call.
			List<string> list = new List<string>();
			foreach (WeatherState weather in _weatherStates)
			{
				list.Add(weather.Name);
			}
			return list;
		}

		/// <summary>
		/// Получить состояние погоды
		/// </summary>
		public WeatherState getWeather(string name)
		{
			// Exact name match; the first match is returned, and null if there is none.
			return _weatherStates.Find(item => item.Name == name);
		}

		/// <summary>
		/// Получить порядок перехода между состояниями
		/// </summary>
		public ReadOnlyCollection<string> getWeatherOrder()
		{
			// A read-only wrapper over the asset's list, not a copy, so it shows any later changes
			// to _weatherOrder.
			return _weatherOrder.AsReadOnly();
		}

		/// <summary>
		/// Получить материал волн карты
		/// </summary>
		public Material getWaveMaterial()
		{
			// One global wave material, unlike the per-terrain prediction material below.
			return _waveMaterial;
		}

		/// <summary>
		/// Получить материал волн предикшена для соответствующего острова
		/// </summary>
		public Material getPredictionWaveMaterial(SharedTypes.TerrainType terrain)
		{
			WorldBlockTerrain data = getTerrainData(terrain);
			if (data == null)
			{
				return null;
			}
			return data.predictionWaveMaterial;
		}

		/// <summary>
		/// Получить материал прокачки углов
		/// </summary>
		public Material getAutoCompleteMaterial()
		{
			return _autoCompleteMaterial;

		}

		public Material getOutlineGlowMaterial()
		{
			return _outlineGlowMaterial;
		}

		/// <summary>
		/// Получить префаб номера размера перехода
		/// </summary>
		public GameObject getPredictionSizePrefab(SharedTypes.TerrainType terrain)
		{
			WorldBlockTerrain data = getTerrainData(terrain);
			if (data == null)
			{
				return null;
			}
			return data.predictionNumberPrefab;
		}

		/// <summary>
		/// Получить префаб пузыря с юнитом
		/// </summary>
		public UnitBubbleController getUnitBubble()
		{
			// The bubble getters return the serialized prefab references directly; they do no
			// lookup and no copying.
			return _unitBubble;
		}

		public UnitBubbleController getRareUnitBubble()
		{
			return _rareUnitBubble;
		}

		public UnitBubbleController getPromoUnitBubble()
		{
			return _promoUnitBubble;
		}

		public UnitBubbleController getEtherWindUnitBubble()
		{
			return _etherWindUnitBubble;
		}

		/// <summary>
		/// Получить префаб HUD информации над блоком
		/// </summary>
		public MetagameHUDBlockController getHUDBlock()
		{
			return _mgHudBlock;
		}


		public HonorPointsPortalController getHonorPointsToDefenderPortalEffect()
		{
			return _honorPointsToDefenderPortalEffect;
		}

		/// <summary>
		/// Префаб эффекта пилинга цепочки
		/// </summary>
		public MetagameObject getAutoCompleteEffect()
		{
			return _autoCompleteEffect;
		}


		public MetagameObject getAgressorPortalPrefab()
		{
			return _agressorPortalPrefab;
		}


		public MetagameObject getDefenderPortalPrefab()
		{
			return _defenderPortalPrefab;
		}

		//*********************************************************
		/// <summary>
		/// Родительский класс для префаба
		/// </summary>
		[Serializable]
		public class MetagameObject
		{
			/// <summary>
			/// Parallel lists matched by index: weights[i] belongs to prefabs[i].
			/// </summary>
			[SerializeField] private List<GameObject> prefabs;
			[SerializeField] private List<float> weights;

			public int count
			{
				get { return prefabs.Count; }
			}

			public GameObject getFirst()
			{
				// Returns null for an empty list instead of throwing.
				return prefabs.Count > 0 ? prefabs[0] : null;
			}

			public GameObject getRandom()
			{
				int index = 0;
				return getRandom(out index);
			}
			/// <summary>
			/// The index is written before the emptiness check, so callers should rely on it only
			/// when the returned prefab is not null.
			/// </summary>
			public GameObject getRandom(out int index)
			{
				index = SharedTypes.RandomStatic.Next(prefabs.Count);
				return prefabs.Count != 0 ? prefabs[index] : null;
			}
			/// <summary>
			/// Builds a new randomizer on each call. Prefabs without a matching weight get 1.0, and
			/// extra weights are ignored; for example, three prefabs with weights [2] are drawn
			/// with weights 2, 1 and 1.
			/// </summary>
			public GameObject getByWeight()
			{
				SharedTypes.WeightedRandomizer<GameObject> weighted = new SharedTypes.WeightedRandomizer<GameObject>();
				for (int i = 0; i < prefabs.Count; i++)
				{
					float weight = weights.Count <= i ? 1.0f : weights[i];
					weighted.Set(prefabs[i], weight, string.Empty);
				}
				return weighted.Next();
			}
		}

		/// <summary>
		/// Префаб участка поля
		/// </summary>
		[Serializable]
		public class WorldBlockObject : MetagameObject
		{
			/// <summary>
			/// Optional shadow prefab variants for the tile; _rotate is exposed unchanged as
			/// rotation.
			/// </summary>
			[SerializeField] private GameObject _topShadow;
			[SerializeField] private GameObject _rightShadow;
			[SerializeField] private GameObject _topAndRightShadow;
			[SerializeField] private GameObject _bottomShadow;
			[SerializeField] private GameObject _leftShadow;
			[SerializeField] private GameObject _topAndLeftShadow;
			[SerializeField] private GameObject _farRightShadow;
			[SerializeField] private GameObject _farTopShadow;
			[SerializeField] private int _rotate;
			public GameObject topShadow{ get { return _topShadow; } }
			public GameObject rightShadow{ get { return _rightShadow; } }
			public GameObject bottomShadow{ get { return _bottomShadow; } }
			public GameObject leftShadow{ get { return _leftShadow; } }
			public GameObject topAndLeftShadow{ get { return _topAndLeftShadow; } }
			public GameObject topAndRightShadow{ get { return _topAndRightShadow; } }
			public GameObject farRightShadow{ get { return _farRightShadow; } }
			public GameObject farTopShadow{ get { return _farTopShadow; } }
			public int rotation{ get { return _rotate; } }
		}
	
		/// <summary>
		/// Родительский класс для хранения данных о тайлах для биома
		/// </summary>
		[Serializable]
		public class WorldBlockTerrain
		{
			/// <summary>
			/// Selects which of the three WorldBlockSet fields getWorldBlockPrefab reads.
			/// </summary>
			public enum BlockSet
			{
				Inactive,
				Active,
				Pattern
			}

			/// <summary>
			/// Key that MetagameData's lookups match against the requested terrain.
			/// </summary>
			public SharedTypes.TerrainType terrain;
			public WorldBlockSet inactive;
			public WorldBlockSet active;
			public WorldBlockSet pattern;
			public GameObject completeEffect;
			/// <summary>
			/// The asset's own layers; getEffects hands out filtered deep copies of them instead.
			/// </summary>
			public List<AmbientEffectLayer> effects;
			public Sound completeSound;
			public GameObject unitBubbleSpawnEffect;
			public GameObject rareUnitBubbleSpawnEffect;
			public GameObject promoUnitBubbleSpawnEffect;
			public GameObject etherWindUnitBubbleSpawnEffect;
			public GameObject predictionNumberPrefab;
			public Material predictionWaveMaterial;

			/// <summary>
			/// Получить префаб блока по типу
			/// </summary>
			public WorldBlockObject getWorldBlockPrefab(WorldGridMono.BlockPartModelType blockType, BlockSet type, WorldGridSharedTypes.BlockRotationType rotation)
			{
				// A null set is logged with the terrain and set type, so a missing block set shows
				// up with both values.
				WorldBlockSet set = null;
				switch (type)
				{
					case BlockSet.Inactive:
						set = inactive;
						break;
					case BlockSet.Active:
						set = active;
						break;
					case BlockSet.Pattern:
						set = pattern;
						break;
				}
				if (set == null)
				{
					_log.Error("Can't get data for terrain {0} of type {1}", terrain, type);
					return null;
				}
				else
				{
					return set.getPrefab(blockType, rotation);
				}
			}


			/// <summary>
			/// Хранение данных о тайлах для поля определенного типа
			/// </summary>
			[Serializable]
			public class WorldBlockSet
			{
				/// <summary>
				/// One rotations group per block model type; FULL is the only type here with no
				/// ground-module counterpart.
				/// </summary>
				[SerializeField] private WorldBlockRotations _full;
				[SerializeField] private WorldBlockRotations _quad;
				[SerializeField] private WorldBlockRotations _shorts;
				[SerializeField] private WorldBlockRotations _x1;
				[SerializeField] private WorldBlockRotations _x2;
				[SerializeField] private WorldBlockRotations _x3;
				
				public WorldBlockObject getPrefab(WorldGridMono.BlockPartModelType blockType, WorldGridSharedTypes.BlockRotationType rotation)
				{
					WorldBlockRotations set = null;
					// Types missing from this switch hit the default case, which logs and returns
					// null; a listed type whose group is unset logs a generic error.
					switch (blockType)
					{
						case WorldGridMono.BlockPartModelType.FULL:
							set = _full;
							break;
						case WorldGridMono.BlockPartModelType.QUAD:
							set = _quad;
							break;
						case WorldGridMono.BlockPartModelType.SHORTS:
							set = _shorts;
							break;
						case WorldGridMono.BlockPartModelType.X1:
							set = _x1;
							break;
						case WorldGridMono.BlockPartModelType.X2:
							set = _x2;
							break;
						case WorldGridMono.BlockPartModelType.X3:
							set = _x3;
							break;
						default:
							_log.Error("Block type {0} is not implemented", blockType);
							return null;
					}
					if (set == null)
					{
						_log.Error("Error");
						return null;
					}
					else
					{
						return set.getByRotation(rotation);
					}
				}
				
				
				/// <summary>
				/// Хранение данных о тайлах для поля определенного типа и определенной трансформации танки
				/// </summary>
				[Serializable]
				public class WorldBlockRotations
				{
					/// <summary>
					/// One tile object per rotation. An unset slot or any other rotation value
					/// yields null without logging.
					/// </summary>
					[SerializeField] private WorldBlockObject _default;
					[SerializeField] private WorldBlockObject _degrees90;
					[SerializeField] private WorldBlockObject _degrees180;
					[SerializeField] private WorldBlockObject _degrees270;
					
					public WorldBlockObject getByRotation(WorldGridSharedTypes.BlockRotationType rotation)
					{
						WorldBlockObject tile = null;
						
						switch (rotation)
						{
							case WorldGridSharedTypes.BlockRotationType.NONE:
								tile = _default;
								break;
							case WorldGridSharedTypes.BlockRotationType.DEGREES_90:
								tile = _degrees90;
								break;
							case WorldGridSharedTypes.BlockRotationType.DEGREES_180:
								tile = _degrees180;
								break;
							case WorldGridSharedTypes.BlockRotationType.DEGREES_270:
								tile = _degrees270;
								break;
						}
						return tile;
					}
				}
			}
		}

		/// <summary>
		/// Хранение данных для префабов частей острова
		/// </summary>
		[Serializable]
		public class GroundModules
		{
			/// <summary>
			/// The ground table uses its own type list: QUAD3 appears here, and there is no FULL
			/// entry.
			/// </summary>
			[SerializeField] private GroundRotations _quad;
			[SerializeField] private GroundRotations _quad3;
			[SerializeField] private GroundRotations _shorts;
			[SerializeField] private GroundRotations _x1;
			[SerializeField] private GroundRotations _x2;
			[SerializeField] private GroundRotations _x3;

			public MetagameObject getPrefab(WorldGridMono.GroundPartModelType groundType, WorldGridSharedTypes.BlockRotationType rotation)
			{
				GroundRotations set = null;
				// Same flow as WorldBlockSet.getPrefab: unlisted types and unset groups are logged
				// and return null.
				switch (groundType)
				{
					case WorldGridMono.GroundPartModelType.QUAD:
						set = _quad;
						break;
					case WorldGridMono.GroundPartModelType.QUAD3:
						set = _quad3;
						break;
					case WorldGridMono.GroundPartModelType.SHORTS:
						set = _shorts;
						break;
					case WorldGridMono.GroundPartModelType.X1:
						set = _x1;
						break;
					case WorldGridMono.GroundPartModelType.X2:
						set = _x2;
						break;
					case WorldGridMono.GroundPartModelType.X3:
						set = _x3;
						break;
					default:
						_log.Error("Block type {0} is not implemented", groundType);
						return null;
				}
				if (set == null)
				{
					_log.Error("Error");
					return null;
				}
				else
				{
					return set.getByRotation(rotation);
				}
			}

			/// <summary>
			/// Хранение данных о тайлах для поля определенного типа и определенной трансформации танки
			/// </summary>
			[Serializable]
			public class GroundRotations
			{
				/// <summary>
				/// Rotation slots for ground parts; they hold plain MetagameObject variant lists
				/// rather than WorldBlockObject.
				/// </summary>
				[SerializeField] private MetagameObject _default;
				[SerializeField] private MetagameObject _degrees90;
				[SerializeField] private MetagameObject _degrees180;
				[SerializeField] private MetagameObject _degrees270;

				public MetagameObject getByRotation(WorldGridSharedTypes.BlockRotationType rotation)
				{
					MetagameObject tile = null;

					switch (rotation)
					{
						case WorldGridSharedTypes.BlockRotationType.NONE:
							tile = _default;
							break;
						case WorldGridSharedTypes.BlockRotationType.DEGREES_90:
							tile = _degrees90;
							break;
						case WorldGridSharedTypes.BlockRotationType.DEGREES_180:
							tile = _degrees180;
							break;
						case WorldGridSharedTypes.BlockRotationType.DEGREES_270:
							tile = _degrees270;
							break;
					}
					return tile;
				}
			}
		}

		/// <summary>
		/// Контур фона карты
		/// </summary>
		[Serializable]
		public class OutlineBlocks
		{
			/// <summary>
			/// Basic and additional serve separate OutlineBlockType values. The ?? falls through to
			/// additional when basic has no entry or its entry has no prefabs, so a type in neither
			/// table gives null.
			/// </summary>
			public Basic basic;
			public Additional additional;
			public GameObject getPrefab(WorldGridSharedTypes.OutlineBlockType blockType)
			{
				return basic.getPrefab(blockType) ?? additional.getPrefab(blockType);
			}
			
			[Serializable]
			public class Basic
			{
				public MetagameObject line;
				public MetagameObject lineBindL;
				public MetagameObject lineBindR;
				public MetagameObject cornerIn;
				public MetagameObject cornerOut;
				public MetagameObject noneLight;
				public MetagameObject noneDark;
				public MetagameObject noneLightCorner;
				public MetagameObject noneDarkCorner;
				public MetagameObject noneFar;
				public MetagameObject noneInside;
				
				public GameObject getPrefab(WorldGridSharedTypes.OutlineBlockType blockType)
				{
					MetagameObject obj = null;
					switch (blockType)
					{
						case WorldGridSharedTypes.OutlineBlockType.LINE:
							obj = line;
							break;
						case WorldGridSharedTypes.OutlineBlockType.LINE_BIND_L:
							obj = lineBindL;
							break;
						case WorldGridSharedTypes.OutlineBlockType.LINE_BIND_R:
							obj = lineBindR;
							break;
						case WorldGridSharedTypes.OutlineBlockType.CORNER_IN:
							obj = cornerIn;
							break;
						case WorldGridSharedTypes.OutlineBlockType.CORNER_OUT:
							obj = cornerOut;
							break;
						case WorldGridSharedTypes.OutlineBlockType.NONE_LIGHT:
							obj = noneLight;
							break;
						case WorldGridSharedTypes.OutlineBlockType.NONE_DARK:
							obj = noneDark;
							break;
						case WorldGridSharedTypes.OutlineBlockType.NONE_LIGHT_CORNER:
							obj = noneLightCorner;
							break;
						case WorldGridSharedTypes.OutlineBlockType.NONE_DARK_CORNER:
							obj = noneDarkCorner;
							break;
						case WorldGridSharedTypes.OutlineBlockType.NONE_FAR:
							obj = noneFar;
							break;
						// BLOCKED_POS is served by the noneInside entry.
						case WorldGridSharedTypes.OutlineBlockType.BLOCKED_POS:
							obj = noneInside;
							break;
					}
					// Picks a random variant from the chosen entry; an unlisted type returns null.
					return obj == null ? null : obj.getRandom();
				}
			}

			[Serializable]
			public class Additional
			{
				/// <summary>
				/// Each BG_FAR level has a straight entry and a corner entry; only the field names
				/// of the corner entries differ in style.
				/// </summary>
				public MetagameObject far1;
				public MetagameObject farCorner1;
				public MetagameObject far2;
				public MetagameObject farCorner2;
				public MetagameObject far3;
				public MetagameObject farCorner3;
				public MetagameObject far4;
				public MetagameObject far4Corner;
				public MetagameObject far5;
				public MetagameObject far5Corner;
				public MetagameObject far6;
				public MetagameObject far6Corner;
				
				public GameObject getPrefab(WorldGridSharedTypes.OutlineBlockType blockType)
				{
					MetagameObject obj = null;
					switch (blockType)
					{
						case WorldGridSharedTypes.OutlineBlockType.BG_FAR1:
							obj = far1;
							break;
						case WorldGridSharedTypes.OutlineBlockType.BG_FAR1_CORNER:
							obj = farCorner1;
							break;
						case WorldGridSharedTypes.OutlineBlockType.BG_FAR2:
							obj = far2;
							break;
						case WorldGridSharedTypes.OutlineBlockType.BG_FAR2_CORNER:
							obj = farCorner2;
							break;
						case WorldGridSharedTypes.OutlineBlockType.BG_FAR3:
							obj = far3;
							break;
						case WorldGridSharedTypes.OutlineBlockType.BG_FAR3_CORNER:
							obj = farCorner3;
							break;
						case WorldGridSharedTypes.OutlineBlockType.BG_FAR4:
							obj = far4;
							break;
						case WorldGridSharedTypes.OutlineBlockType.BG_FAR4_CORNER:
							obj = far4Corner;
							break;
						case WorldGridSharedTypes.OutlineBlockType.BG_FAR5:
							obj = far5;
							break;
						case WorldGridSharedTypes.OutlineBlockType.BG_FAR5_CORNER:
							obj = far5Corner;
							break;
						case WorldGridSharedTypes.OutlineBlockType.BG_FAR6:
							obj = far6;
							break;
						case WorldGridSharedTypes.OutlineBlockType.BG_FAR6_CORNER:
							obj = far6Corner;
							break;
					}
					return obj == null ? null : obj.getRandom();
				}
			}
		}

		/// <summary>
		/// Состояние погодных настроек
		/// </summary>
		[Serializable]
		public class WeatherState
		{
			/// <summary>
			/// Key used by getWeather and listed by getWeatherList; _weatherOrder refers to states
			/// by this name.
			/// </summary>
			public string Name;

			public List<GameObject> globalEffects;
			public MgSound ambientSound;

			/// <summary>
			/// These defaults apply to entries that the asset does not override.
			/// </summary>
			public float saturation = 1.0f;

			public Color blocksTint = new Color(0.5f, 0.5f, 0.5f);
			public Color skyTint = new Color(0.5f, 0.5f, 0.5f);

			public float windScaleX = 0.010f;
			public float windScaleZ = 0.026f;
			public float windHeight = 0.450f;
			
			public float waterSpeed = 1.0f;
			public float waterRipple = 0.5f;
		}

		
		/// <summary>
		/// Настройки порождения специальный эффект на поле
		/// </summary>
		[Serializable]
		public class AmbientEffectLayer
		{
			/// <summary>
			/// Values are numbered explicitly, so a stored integer keeps pointing at the same
			/// member if the enum is reordered.
			/// </summary>
			public enum EffectCapType
			{
				/// <summary>
				/// Порождать количество кусков равное корень квадратный от количества блоков
				/// </summary>
				SizeSqrt = 0,
				/// <summary>
				/// Порождать количество кусков равное количеству блоков
				/// </summary>
				Size = 1,
				/// <summary>
				/// Порождать количество кусков равное случайному числу от 0 до MaxRand
				/// </summary>
				Rand = 2,
				/// <summary>
				/// Порождать количество кусков равное количествоблоков на SizeCoeff
				/// </summary>
				SizeCoeff = 3,
			}

			public enum EffectPosType
			{
				/// <summary>
				/// Порождать точки по нижнему и левому краю().
				/// </summary>
				CrossPos = 0,
				/// <summary>
				/// Порождать точки только по нижнему и левому краю().
				/// </summary>
				LeftAndBottomBorder = 1,
				/// <summary>
				/// Порождать точки вдоль диагонали().
				/// </summary>
				Dissection = 2,
			}

			/// <summary>
			/// Read by MetagameData.getEffects to include or drop a layer depending on its event
			/// flag.
			/// </summary>
			public enum ValentineEvent
			{
				NotEvent,
				OnlyEvent,
				Both
			}


			public string Name = String.Empty;
			public EffectCapType capType;
			public EffectPosType posType;
			public int minSize;
			/// <summary>
			/// Defaults to int.MaxValue, the largest value the field can hold; minSize defaults to
			/// 0.
			/// </summary>
			public int maxSize = int.MaxValue;
			public bool isStatic;
			public float sizeCoeff = 1.0f;
			public int maxRand;
			/// <summary>
			/// Initialized so a new layer starts with an empty list rather than null.
			/// </summary>
			public List<AmbientEffect> effects = new List<AmbientEffect>();
			public ValentineEvent valentineEvent = ValentineEvent.Both;

			/// <summary>
			/// An effect is included when weather is null or empty, when the effect lists no
			/// weather states, or when its list contains the weather name; it must also pass
			/// checkPosition. For example, for weather "rain" and Corner, an effect with states
			/// ["rain"], corner true and rate 2 is added with weight 2.
			/// </summary>
			public SharedTypes.WeightedRandomizer<AmbientEffect> getRandomizer(string weather, AmbientEffect.PositionType positionType)
			{
				SharedTypes.WeightedRandomizer<AmbientEffect> ret = new SharedTypes.WeightedRandomizer<AmbientEffect>();
				foreach (AmbientEffect item in effects)
				{
					if (String.IsNullOrEmpty(weather) || item.weatherStates.Count == 0 || item.weatherStates.FindIndex(
						delegate(string weatherState)
						{
							return weatherState == weather;
						}) != -1)
					{
						if (item.checkPosition(positionType))
						{
							// The double rate is narrowed to float for the randomizer.
							ret.Set(item, (float)item.rate, String.Empty);
						}
					}
				}
				return ret;
			}

			/// <summary>
			/// The copy carries Name, capType, posType, isStatic, maxRand, minSize, maxSize,
			/// sizeCoeff, valentineEvent and the effects.
			/// </summary>
			public AmbientEffectLayer getCopy()
			{
				// Copies every field listed in the summary and gives the copy a new effects list
				// holding a getCopy of each effect; prefab references inside stay shared with the
				// asset.
				AmbientEffectLayer layer = new AmbientEffectLayer();
				layer.capType = capType;
				layer.effects = new List<AmbientEffect>(effects.Count);
				layer.isStatic = isStatic;
				layer.maxRand = maxRand;
				layer.posType = posType;
				layer.minSize = minSize;
				layer.maxSize = maxSize;
				layer.Name = Name;
				layer.sizeCoeff = sizeCoeff;
				layer.valentineEvent = valentineEvent;
				foreach (AmbientEffect effect in effects)
				{
					layer.effects.Add(effect.getCopy());
				}
				return layer;
			}
		}

		[Serializable]
		public class AmbientEffect
		{
			private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(AmbientEffect));

			/// <summary>
			/// Flag values are powers of two, but checkPosition matches single values only, so None
			/// or any combined value falls through to true; for example, Square1x1|Corner (24)
			/// passes every effect.
			/// </summary>
			[FlagsAttribute]
			public enum PositionType
			{
				None = 0,
				Square2x2 = 1,
				Rect1x2 = 2,
				Rect2x1 = 4,
				Square1x1 = 8,
				Corner = 16,
			}


			public GameObject prefabLink;

			/// <summary>
			/// An empty list means the effect qualifies under every weather in getRandomizer.
			/// </summary>
			public List<string> weatherStates = new List<string>();
			/// <summary>
			/// Relative weight in getRandomizer; 1 by default.
			/// </summary>
			public double rate = 1;

			public bool coverZone;	
			public bool square2x2;
			public bool square1x1;
			public bool rect1x2;
			public bool rect2x1;
			public bool corner;

			public bool rotateEffect = true;

			/// <summary>
			/// Default delay range from 3 to 6, unless the asset sets other values.
			/// </summary>
			public float minDelay = 3.0f;
			public float maxDelay = 6.0f;

			/// <summary>
			/// Each single position type returns its own bool; anything else returns true.
			/// </summary>
			public bool checkPosition(AmbientEffect.PositionType positionType)
			{
				switch (positionType)
				{
					case AmbientEffect.PositionType.Corner:
						return corner;
					case AmbientEffect.PositionType.Rect1x2:
						return rect1x2;
					case AmbientEffect.PositionType.Rect2x1:
						return rect2x1;
					case AmbientEffect.PositionType.Square1x1:
						return square1x1;
					case AmbientEffect.PositionType.Square2x2:
						return square2x2;
				}
				return true;
			}


			public AmbientEffect getCopy()
			{
				// weatherStates gets its own list, so editing the copy's states leaves the
				// original alone; prefabLink stays a shared reference.
				AmbientEffect effect = new AmbientEffect();
				effect.prefabLink = this.prefabLink;
				effect.rate = this.rate;
				effect.weatherStates = new List<string>(weatherStates);
				effect.coverZone = this.coverZone;
				effect.square2x2 = this.square2x2;
				effect.square1x1 = this.square1x1;
				effect.rect1x2 = this.rect1x2;
				effect.rect2x1 = this.rect2x1;
				effect.corner = this.corner;
				effect.rotateEffect = this.rotateEffect;
				effect.minDelay = this.minDelay;
				effect.maxDelay = this.maxDelay;
				return effect;
			}
		}

		/// <summary>
		/// Параметры для эффекта пилинга цепочки
		/// </summary>
		[Serializable]
		public class JokerEffect
		{
			/// <summary>
			/// Serialized materials exposed through the jokerEffect property.
			/// </summary>
			public Material enabledMaterial;
			public Material disabledMaterial;
		}

		//*********************************************************

		public enum MusicPackType
		{
			/// <summary>
			/// Chooses between the Normal and MissionMap name tables in loadMusic.
			/// </summary>
			Normal,
			MissionMap,
		}

		/// <summary>
		/// The serialized fields below are filled from the asset and read by the instance getters
		/// above.
		/// </summary>
		[SerializeField] private EoCameraParameters _cameraParams;
		[SerializeField] private List<WorldBlockTerrain> _terrains;
		[SerializeField] private List<GameObject> _buildings;
		[SerializeField] private GroundModules _groundModules;
		/// <summary>
		/// Typed as a block set but reached only through getPatternOutline, which passes NONE
		/// rotation.
		/// </summary>
		[SerializeField] private WorldBlockTerrain.WorldBlockSet _patternOutline;
		[SerializeField] private Material _waveMaterial;
		[SerializeField] private Material _autoCompleteMaterial;
		[SerializeField] private Material _outlineGlowMaterial;
		[SerializeField] private OutlineBlocks _outline;
		/// <summary>
		/// These six pools back getPrefab(MetagameObjectType), one pool per object type.
		/// </summary>
		[SerializeField] private MetagameObject _availableBlock;
		[SerializeField] private MetagameObject _availableOnePosBlock;
		[SerializeField] private MetagameObject _availableBlockBreaksPattern;
		[SerializeField] private MetagameObject _availableBlockQuestProgress;
		[SerializeField] private MetagameObject _phantomBlock;
		[SerializeField] private MetagameObject _lastBlockPhantom;
		[SerializeField] private MetagameHUDBlockController _mgHudBlock;
		[SerializeField] private MetagameObject _autoCompleteEffect;
		[SerializeField] private UnitBubbleController _unitBubble;
		[SerializeField] private UnitBubbleController _rareUnitBubble;
		[SerializeField] private UnitBubbleController _promoUnitBubble;
		[SerializeField] private UnitBubbleController _etherWindUnitBubble;
		[SerializeField] private HonorPointsPortalController _honorPointsToDefenderPortalEffect;
		[SerializeField] private MetagameObject _agressorPortalPrefab;
		[SerializeField] private MetagameObject _defenderPortalPrefab;
		[SerializeField] private ObjectPool _objectPool;
		[SerializeField] private List<WeatherState> _weatherStates;
		/// <summary>
		/// Names of weather states; getWeatherOrder returns this list read-only.
		/// </summary>
		[SerializeField] private List<string> _weatherOrder;
		[SerializeField] private JokerEffect _jokerEffect;

		public JokerEffect jokerEffect
		{
			get { return _jokerEffect; }
		}

		/// <summary>
		/// Static state shared by all callers: set by loadMgData and loadMusic, read by data and
		/// musicData, and nulled by clearDataReference.
		/// </summary>
		private static MetagameData _instance;
		private static MusicResources _musicInstance;

		public MetagameData()
		{
			
		}
	}
}
