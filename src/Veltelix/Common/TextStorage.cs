/*
 * Holds the game's localized texts in one ScriptableObject whose single instance is reached
 * through static members. The instance is loaded lazily from a per-language parsed asset (asset
 * bundle first, then Resources), or a fresh one is created. Typed storages serve units, quests,
 * dialogs and the like. Common text files listed in the paths file are merged into one key-to-text
 * dictionary that GetText, TryGetText and TryParseAndFormat read. Setting Language swaps in that
 * language's asset, switches the storages, rebuilds the dictionary and rewrites every static
 * string field registered through CreateLinks. Editor-side members load, unload, save, copy,
 * remove and export texts by delegating to the storages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using Logic;
using Debug = UnityEngine.Debug;

namespace Veltelix.Common
{
	public class TextStorage : ScriptableObject
	{
		/// <summary>
		/// Root folder of the localization data; GetParsedAssetPath prefixes it, so English gives
		/// "assets/resources/localization/en/_parsed_data.asset".
		/// </summary>
		private const string LocalizationPath = "assets/resources/localization/";

        /// <summary>
        /// The full name is used in error messages, while asset bundle and Resources lookups use
        /// the name without extension.
        /// </summary>
        private const string CommonTextPathsFileName = "common_text_paths.txt";
        private const string CommonTextPathsFileNameWithoutExtension = "common_text_paths";

		private const string CommonTextPathsPath = LocalizationPath + CommonTextPathsFileName;

		/// <summary>
		/// Name of the per-language parsed TextStorage asset; OnEnable compares object names
		/// against it, ignoring case, to keep such assets out of singleton registration.
		/// </summary>
		private const string ParsedDataAssetName = "_parsed_data";

		/// <summary>
		/// Marks a static string field whose value should be the common text stored under Key;
		/// CreateLinks finds these fields and the Language setter rewrites them.
		/// </summary>
		[AttributeUsage(AttributeTargets.Field)]
		public class LinkAttribute : Attribute
		{
			public LinkAttribute([NotNull] string key)
			{
                this.Key = key;
			}

            public readonly string Key = string.Empty;

            /// <summary>
            /// FieldInfo for Key is fetched once, so GetKey can read the key from an attribute
            /// instance that CreateLinks holds only as object.
            /// </summary>
            private static readonly FieldInfo s_keyFieldInfo = typeof(LinkAttribute).GetField("Key");
            public static string GetKey(object obj)
            {
                return (string)s_keyFieldInfo.GetValue(obj);
            }
		}

		/// <summary>
		/// Binds one static string field to one text key, so the field can be rewritten after a
		/// language change.
		/// </summary>
		private class TextLink
		{
			public TextLink([NotNull] string key, FieldInfo field)
			{
				this.m_key = key;
				this.m_field = field;
			}

			/// <summary>
			/// Null is passed as the target because the field is static; a missing key writes
			/// "[key]", as GetText returns.
			/// </summary>
			public void Update()
			{
				m_field.SetValue(null, GetText(this.m_key));
			}

			private FieldInfo m_field;
			private string m_key = string.Empty;
		}

		/// <summary>
		/// Registered links grouped by the type that was scanned; the Language setter walks all of
		/// them after rebuilding the common texts.
		/// </summary>
		private static readonly Dictionary<Type, List<TextLink>> m_linksByType = new Dictionary<Type, List<TextLink>>();

		/// <summary>
		/// Scans the type's static string fields and links each that carries LinkAttribute, writing
		/// its text at once, which loads the singleton if none exists yet. Dictionary.Add throws
		/// ArgumentException if the same type is registered twice, so call it once per type.
		/// </summary>
		public static void CreateLinks(Type type)
		{
			List<TextLink> typeTextlinks = new List<TextLink>(4);
			m_linksByType.Add(type, typeTextlinks);

			FieldInfo[] fieldInfos = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			for (int i = 0; i < fieldInfos.Length; ++i)
			{
				var f = fieldInfos[i];
				// Only string fields can receive text; fields of other types are skipped even when
				// they carry the attribute.
				if (f.FieldType != typeof(string))
				{
					continue;
				}
				foreach (object attr in f.GetCustomAttributes(true))
				{
					Type attrType = attr.GetType();
					// Exact type comparison, so an attribute class derived from LinkAttribute is
					// not matched.
					if (attrType != typeof(LinkAttribute))
					{
						continue;
					}
					// A readonly field is only warned about; linking and the first write still go
					// ahead.
					if (f.IsInitOnly)
					{
						Debug.LogWarning(string.Format("Create text link: Field '{0}::{1}' is readonly. Language changes not supported", f.DeclaringType, f.Name));
					}
					string key = LinkAttribute.GetKey(attr);
					TextLink link = new TextLink(key, f);
					typeTextlinks.Add(link);
					link.Update();
					// Stops at the first LinkAttribute, so a field yields at most one link.
					break;
				}
			}
		}

		/// <summary>
		/// When false, the Instance getter and the Language setter skip parsed-asset loading and
		/// use CreateInstance or the existing instance.
		/// </summary>
		private static bool CanLoadFromAsset = true;

		/// <summary>
		/// Every value of the Language enum, taken once; LoadAll, UnloadAll and SaveAllAsAsset
		/// iterate it.
		/// </summary>
		public static readonly Language[] Languages = (Language[])Enum.GetValues(typeof(Language));

		/// <summary>
		/// Language the instance currently serves; being serialized, a parsed asset arrives with
		/// the value it was stored with until the setter overwrites it.
		/// </summary>
		[SerializeField]
		private Language m_language = Common.Language.English;

		[SerializeField]
		private UnitTextStorage m_units;

		[SerializeField]
		private AchievmentTextStorage m_achievments;

		[SerializeField]
		private AbilityTextStorage m_abilities;

		[SerializeField]
		private PassiveAbilityTextStorage m_passiveAbilities;

		[SerializeField]
		private QuestTextStorage m_quests;

		[SerializeField]
		private DialogTextStorage m_dialogs;

		[SerializeField]
		private BossTextStorage m_bosses;

		[SerializeField]
		private StoreItemTextStorage m_storeItems;

		[SerializeField]
		private BuildingTextStorage m_buildings;

		[SerializeField]
		private ChestTextStorage m_chests;

		[SerializeField]
		private GameEpisodeTextStorage m_gameEpisodes;

		[SerializeField]
		private GameMissionTextStorage m_gameMissions;

		/// <summary>
		/// One storage per path listed in the common text paths file, in file order when built by
		/// LoadAllCommonTexts; CommonTextsToDictionary merges them.
		/// </summary>
		[SerializeField]
		private List<CommonTextStorage> m_commonTextStorages;

		[SerializeField]
		private LeaderboardTextStorage m_leaderboards;

        /// <summary>
        /// Flat key-to-text map for the current language, built from m_commonTextStorages; the text
        /// lookups below read only this map.
        /// </summary>
        private Dictionary<string, string> m_commonTexts = new Dictionary<string, string>();
        /// <summary>
        /// Not serialized; StoragesToList rebuilds it in OnEnable, and Load, Save, Unload and the
        /// CSV export follow its order.
        /// </summary>
        private ITextStorage[] m_storages;

        private static TextStorage m_instance = null;
        /// <summary>
        /// Set and cleared together with m_instance at each assignment here; the Instance getter
        /// tests this flag rather than m_instance.
        /// </summary>
        private static bool m_instanceIsNull = true;

        /// <summary>
        /// When no instance is registered, tries the English parsed asset, and if that is disabled
        /// or fails creates an empty instance that registers itself in OnEnable.
        /// </summary>
        private static TextStorage Instance
        {
            get
            {
                if (m_instanceIsNull)
                {
                    // English is the fixed starting language; the Language setter switches
                    // afterwards.
                    if (!CanLoadFromAsset || !TryLoadFromAsset(Common.Language.English))
                    {
                        // The result is not kept here: Unity runs OnEnable during CreateInstance,
                        // and that assigns m_instance and runs Init.
                        ScriptableObject.CreateInstance<TextStorage>();
                    }
                }
                return m_instance;
            }
        }

        /// <summary>
        /// Drops the current instance and rebuilds one for the same language. The language is read
        /// before destruction, since afterwards the getter would start over from English.
        /// </summary>
        public static void RefreshData()
        {
            Language lang = Language;

            // Destroy is for play mode; edit mode needs DestroyImmediate.
            if (Application.isPlaying)
                Destroy(m_instance);
            else
                DestroyImmediate(m_instance);

            m_instance = null;
            m_instanceIsNull = true;

            // Going through the setter reloads the parsed asset and relinks fields instead of only
            // storing the value.
            Language = lang;
        }

        public static Language Language
        {
            get
            {
                // Reading the language first creates or loads the singleton if none is registered.
                return Instance.m_language;
            }

            // Order matters here. The asset for the new language replaces the instance first,
            // every storage is switched, the common text dictionary is rebuilt, since it reads
            // Language, and the linked fields are refreshed last, so they see the rebuilt
            // dictionary.
            set
            {
                if (CanLoadFromAsset)
                {
                    // The result is ignored: on failure the current instance, or one made by the
                    // getter, is switched to the new language in place.
                    TryLoadFromAsset(value);
                }

                Instance.m_language = value;
                foreach (var storage in Instance.m_storages)
                {
                    storage.Language = value;
                }

                foreach (var cts in Instance.m_commonTextStorages)
                {
                    cts.Language = value;
                }

                Instance.CommonTextsToDictionary();
                foreach (var links in m_linksByType.Values)
                {
                    for(int i=0; i<links.Count; ++i)
                    {
                        links[i].Update();
                    }
                }
            }
        }

        /// <summary>
        /// Reading any typed accessor goes through Instance, so the first access may load or create
        /// the singleton.
        /// </summary>
        public static ITextStorage<int, UnitText> Units
        {
            get
            {
                return Instance.m_units;
            }
        }

        public static ITextStorage<int, AchievmentText> Achievments
        {
            get
            {
                return Instance.m_achievments;
            }
        }

        public static ITextStorage<int, AbilityText> Abilities
        {
            get
            {
                return Instance.m_abilities;
            }
        }

        public static ITextStorage<int, PassiveAbilityText> PassiveAbilities
        {
            get
            {
                return Instance.m_passiveAbilities;
            }
        }

        public static ITextStorage<int, QuestText> Quests
        {
            get
            {
                return Instance.m_quests;
            }
        }

        public static ITextStorage<int, DialogText> Dialogs
        {
            get
            {
                return Instance.m_dialogs;
            }
        }

        public static ITextStorage<int, BossText> Bosses
        {
            get
            {
                return Instance.m_bosses;
            }
        }

        public static ITextStorage<int, StoreItemText> StoreItems
        {
            get
            {
                return Instance.m_storeItems;
            }
        }

        /// <summary>
        /// Buildings and Chests are protected, so code outside TextStorage and its subclasses
        /// reaches them through StorageType-based members such as Copy and Remove.
        /// </summary>
        protected static ITextStorage<int, BuildingText> Buildings
        {
            get
            {
                return Instance.m_buildings;
            }
        }

        protected static ITextStorage<int, ChestText> Chests
        {
            get
            {
                return Instance.m_chests;
            }
        }

        public static ITextStorage<int, GameEpisodeText> GameEpisodes
        {
            get
            {
                return Instance.m_gameEpisodes;
            }
        }

        public static ITextStorage<int, GameMissionText> GameMissions
        {
            get
            {
                return Instance.m_gameMissions;
            }
        }

        public static ITextStorage<int, LeaderboardText> Leaderboards
        {
            get
            {
                return Instance.m_leaderboards;
            }
        }

        /// <summary>
        /// Unity calls this when the object is created or loaded. Objects not named like the parsed
        /// asset compete for the singleton: the first registers and is initialized, and a later
        /// different one is destroyed. Parsed assets skip registration, and TryLoadFromAsset
        /// installs them instead.
        /// </summary>
        private void OnEnable()
        {
            // Third argument true makes the match case-insensitive, so "_Parsed_Data" counts too.
            bool isParsedData = string.Compare(name, ParsedDataAssetName, true) == 0;
            if (!isParsedData)
            {
                if (m_instance == null)
                {
                    m_instance = this;
                    m_instanceIsNull = false;
                    Init();
                }
                else if (m_instance != this)
                {
                    // A second candidate is logged and destroyed; the instance already registered
                    // stays.
                    Debug.LogWarning(string.Format("TextStorage Memory leak? This name: {0}, static instance name: {1}", name, m_instance.name));
                    if (Application.isPlaying)
                        Destroy(this);
                    else
                        DestroyImmediate(this);
                }

                // Hidden from the hierarchy, not saved and not editable; applied to the registered
                // instance, which after a duplicate is the earlier one.
                m_instance.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSave | HideFlags.NotEditable;
            }

            // Runs after Init, so on a fresh instance the array holds the storages Init just
            // created rather than nulls.
            StoragesToList();
            // Pushes the singleton's language into the singleton's storages, whichever object this
            // callback runs on.
            foreach (var storage in Instance.m_storages)
            {
                storage.Language = Instance.m_language;
            }
            foreach (var cts in Instance.m_commonTextStorages)
            {
                cts.Language = Instance.m_language;
            }

            if (isParsedData)
            {
                OnDestroy();
            }
        }

        private void OnDestroy()
        {
        }

		/// <summary>
		/// Fills gaps in m_instance, which callers assign beforehand. A null or empty common list
		/// is loaded from the paths file, while a filled one is only merged into the dictionary.
		/// Each typed storage that is null is created and loaded for the current language; storages
		/// present in a loaded asset are kept as they are.
		/// </summary>
		private static void Init()
        {
            // A null list and an empty list both lead to a full load; the null case also gets a
            // new list first.
            if (m_instance.m_commonTextStorages == null)
            {
                m_instance.m_commonTextStorages = new List<CommonTextStorage>();
                m_instance.LoadAllCommonTexts();
            }
            else if (m_instance.m_commonTextStorages.Count == 0)
            {
                m_instance.LoadAllCommonTexts();
            }
            else
            {
                m_instance.CommonTextsToDictionary();
            }

            // Language reads m_instance, which is already set, so this does not re-enter the
            // loading path.
            if (m_instance.m_units == null)
            {
                m_instance.m_units = new UnitTextStorage();
                m_instance.m_units.Load(Language);
            }

            if (m_instance.m_achievments == null)
            {
                m_instance.m_achievments = new AchievmentTextStorage();
                m_instance.m_achievments.Load(Language);
            }

            if (m_instance.m_abilities == null)
            {
                m_instance.m_abilities = new AbilityTextStorage();
                m_instance.m_abilities.Load(Language);
            }

            if (m_instance.m_passiveAbilities == null)
            {
                m_instance.m_passiveAbilities = new PassiveAbilityTextStorage();
                m_instance.m_passiveAbilities.Load(Language);
            }

            if (m_instance.m_quests == null)
            {
                m_instance.m_quests = new QuestTextStorage();
                m_instance.m_quests.Load(Language);
            }

            if (m_instance.m_dialogs == null)
            {
                m_instance.m_dialogs = new DialogTextStorage();
                m_instance.m_dialogs.Load(Language);
            }

            if (m_instance.m_bosses == null)
            {
                m_instance.m_bosses = new BossTextStorage();
                m_instance.m_bosses.Load(Language);
            }
         
            if (m_instance.m_storeItems == null)
            {
                m_instance.m_storeItems = new StoreItemTextStorage();
                m_instance.m_storeItems.Load(Language);
            }

            if (m_instance.m_buildings == null)
            {
                m_instance.m_buildings = new BuildingTextStorage();
                m_instance.m_buildings.Load(Language);
            }

            if (m_instance.m_chests == null)
            {
                m_instance.m_chests = new ChestTextStorage();
                m_instance.m_chests.Load(Language);
            }

            if (m_instance.m_gameEpisodes == null)
            {
                m_instance.m_gameEpisodes = new GameEpisodeTextStorage();
                m_instance.m_gameEpisodes.Load(Language);
            }

            if(m_instance.m_gameMissions == null)
            {
                m_instance.m_gameMissions = new GameMissionTextStorage();
                m_instance.m_gameMissions.Load(Language);
            }

            if (m_instance.m_leaderboards == null)
            {
                m_instance.m_leaderboards = new LeaderboardTextStorage();
                m_instance.m_leaderboards.Load(Language);
            }
        }

		#region Editor

		/// <summary>
		/// Load assets for Language
		/// </summary>
		/// <param name="language"></param>
		public static void Load(Language language)
		{
			// Loads the given language into every typed storage.
			foreach (var storage in Instance.m_storages)
			{
				storage.Load(language);
			}

            // Common texts are reloaded for the current Language, not for the argument, and the
            // dictionary is rebuilt.
            Instance.LoadAllCommonTexts();
		}

		/// <summary>
		/// Load all assets
		/// </summary>
		public static void LoadAll()
        {
            // Each pass also reloads all common texts, so they are loaded once per language value,
            // each time for the current Language.
            foreach (var lang in Languages)
            {
                Load(lang);
            }
		}

        /// <summary>
        /// Loads the parsed asset for the language, from the GameDataManager asset bundle when
        /// there is one, else from Resources. On success a different current instance is destroyed
        /// and the asset becomes the initialized singleton. On failure it returns false and changes
        /// nothing. Japanese, for example, looks up "localization/ja/_parsed_data".
        /// </summary>
        public static bool TryLoadFromAsset(Language language)
        {
            TextStorage asset = null;

            string assetPath = GetParsedResourcePath(language);

            var assetBundle = Logic.GameDataManager.instance == null ? null : Logic.GameDataManager.instance.assetBundle;
            if (assetBundle != null)
            {
                asset = assetBundle.Load(assetPath, typeof(TextStorage)) as TextStorage;
            }

            if (asset == null)
            {
                asset = Resources.Load(assetPath, typeof(TextStorage)) as TextStorage;
            }

            if (asset == null)
            {
                return false;
            }

            // When the loaded asset already is the current instance, nothing is destroyed and Init
            // runs on it again.
            if (m_instance != null && m_instance != asset)
            {
                if (Application.isPlaying)
                    Destroy(m_instance);
                else
                    DestroyImmediate(m_instance);
                m_instance = null;
                m_instanceIsNull = true;
            }

            m_instance = asset;
            m_instanceIsNull = false;
            // Init creates any typed storage missing from the asset and merges or loads the common
            // texts for the asset's stored language.
            Init();

            return true;
        }

		/// <summary>
		/// Unload specified language
		/// </summary>
		/// <param name="language"></param>
		public static void Unload(Language language)
		{
			// Only typed storages drop the language; common texts are cleared by UnloadAll.
			foreach (var storage in Instance.m_storages)
			{
				storage.Unload(language);
			}
		}

		/// <summary>
		/// Unload all assets
		/// </summary>
        public static void UnloadAll()
		{
            foreach (var lang in Languages)
            {
                Unload(lang);
            }

            // After this the common dictionary is empty, so GetText returns "[key]" for every key
            // until common texts load again, for example through Load.
            foreach (var cts in Instance.m_commonTextStorages)
            {
                cts.Dispose();
            }
            Instance.m_commonTextStorages.Clear();
            Instance.m_commonTexts.Clear();
		}

		/// <summary>
		/// Save texts to xml
		/// </summary>
		/// <param name="language"></param>
		public static void Save(Language language)
		{
			// Typed storages only; common storages are not saved here.
			foreach (var storage in Instance.m_storages)
			{
				storage.Save(language);
			}
		}

		/// <summary>
		/// Save all... to xml
		/// </summary>
		/// <param name="storageType"></param>
		/// <param name="sourceLanguage"></param>
		/// <param name="translations"></param>
        public static void Save(StorageType storageType, Language sourceLanguage, params Language[] translations)
		{
			// The source language is saved first, then each translation in the order given; an
			// unmatched type is logged by GetStorage and nothing is saved.
			var storage = GetStorage(storageType);
			if (storage != null)
			{
				storage.Save(sourceLanguage);
				foreach (var translation in translations)
				{
					storage.Save(translation);
				}
			}
		}

		public static void SaveAsAsset(Language language)
		{
		}

        public static void SaveAllAsAsset()
        {
            foreach (var lang in Languages)
            {
                SaveAsAsset(lang);
            }
        }

        /// <summary>
        /// Project path of the parsed asset; French gives
        /// "assets/resources/localization/fr/_parsed_data.asset".
        /// </summary>
        public static string GetParsedAssetPath(Language language)
        {
            return string.Format("{0}{1}/{2}.asset", LocalizationPath, GetLanguageKey(language), ParsedDataAssetName);

        }
        /// <summary>
        /// Path relative to a Resources folder and without extension, as the bundle and Resources
        /// lookups take it; French gives "localization/fr/_parsed_data".
        /// </summary>
        public static string GetParsedResourcePath(Language language)
        {
            return string.Format("localization/{0}/{1}", GetLanguageKey(language), ParsedDataAssetName);
        }

		/// <summary>
		/// Duplicate text from one id to another
		/// </summary>
		/// <param name="storageType"></param>
		/// <param name="srcId"></param>
		/// <param name="dstId"></param>
		public static void Copy(StorageType storageType, int srcId, int dstId)
        {
            // Dispatches to the matching accessor, each going through Instance; a StorageType
            // without a case is logged, not thrown.
            switch (storageType)
            {
                case StorageType.Units:
                    Units.Copy(srcId, dstId);
                    break;
                case StorageType.Achievments:
                    Achievments.Copy(srcId, dstId);
                    break;
                case StorageType.Abilities:
                    Abilities.Copy(srcId, dstId);
                    break;
				case StorageType.PassiveAbilities:
					PassiveAbilities.Copy(srcId, dstId);
					break;
                case StorageType.Quests:
                    Quests.Copy(srcId, dstId);
                    break;
                case StorageType.Dialogs:
                    Dialogs.Copy(srcId, dstId);
                    break;
                case StorageType.Bosses:
                    Bosses.Copy(srcId, dstId);
                    break;
                case StorageType.StoreItems:
                    StoreItems.Copy(srcId, dstId);
                    break;
				case StorageType.Buildings:
					Buildings.Copy(srcId, dstId);
					break;
				case StorageType.Chests:
					Chests.Copy(srcId, dstId);
					break;
                case StorageType.LeaderBoards:
                    Leaderboards.Copy(srcId, dstId);
                    break;
				case StorageType.GameEpisodes:
					GameEpisodes.Copy(srcId, dstId);
					break;
				case StorageType.GameMissions:
					GameMissions.Copy(srcId, dstId);
					break;
                default:
                    Debug.LogError(string.Format("Case for {0} not implemented", storageType));
                    break;
            }
        }

        /// <summary>
        /// Remove text by id
        /// </summary>
        /// <param name="storageType"></param>
        /// <param name="id"></param>
        public static void Remove(StorageType storageType, int id)
        {
            // Same dispatch as Copy; an unhandled StorageType is logged and nothing is removed.
            switch (storageType)
            {
                case StorageType.Units:
                    Units.Remove(id);
                    break;
                case StorageType.Achievments:
                    Achievments.Remove(id);
                    break;
                case StorageType.Abilities:
                    Abilities.Remove(id);
                    break;
				case StorageType.PassiveAbilities:
					PassiveAbilities.Remove(id);
					break;
                case StorageType.Quests:
                    Quests.Remove(id);
                    break;
                case StorageType.Dialogs:
                    Dialogs.Remove(id);
                    break;
                case StorageType.Bosses:
                    Bosses.Remove(id);
                    break;
                case StorageType.StoreItems:
                    StoreItems.Remove(id);
                    break;
				case StorageType.Buildings:
					Buildings.Remove(id);
					break;
				case StorageType.Chests:
					Chests.Remove(id);
					break;
                case StorageType.LeaderBoards:
                    Leaderboards.Remove(id);
                    break;
				case StorageType.GameEpisodes:
					GameEpisodes.Remove(id);
					break;
				case StorageType.GameMissions:
					GameMissions.Remove(id);
					break;
                default:
                    Debug.LogError(string.Format("Case for {0} not implemented", storageType));
                    break;
            }
        }

		/// <summary>
		/// Export all text storages to csv file
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="sourceLanguage"></param>
		/// <param name="translations"></param>
		/// <param name="customStrings"></param>
        public static void ExportToCsv(string fileName, Language sourceLanguage, Language[] translations, string[] customStrings)
        {
            // Typed storages write first in m_storages order, then the common storages in list
            // order, all into one writer that the using block disposes even if a storage throws.
            using (var csv = new CsvWriter(fileName))
            {
                foreach (var storage in Instance.m_storages)
                {
                    storage.ExportToCsv(csv, sourceLanguage, translations, customStrings);
                }

                foreach (var cts in Instance.m_commonTextStorages)
                {
                    cts.ExportToCsv(csv, sourceLanguage, translations, customStrings);
                }
            }
        }

        /// <summary>
        /// Export text storages by types to csv file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="storageTypes"></param>
        /// <param name="sourceLanguage"></param>
        /// <param name="translations"></param>
        /// <param name="customStrings"></param>
        public static void ExportToCsv(string fileName, Type[] storageTypes, Language sourceLanguage, Language[] translations, string[] customStrings)
        {
            using (var csv = new CsvWriter(fileName))
            {
                foreach (var storage in Instance.m_storages)
                {
                    // Exact runtime type match, so listing a base type does not select derived
                    // storages.
                    if (Array.IndexOf(storageTypes, storage.GetType()) >= 0)
                    {
                        storage.ExportToCsv(csv, sourceLanguage, translations, customStrings);
                    }
                }

                // Common storages are selected by the list's own type, List<CommonTextStorage>,
                // not by CommonTextStorage; passing that list type exports all of them.
                if (Array.IndexOf(storageTypes, Instance.m_commonTextStorages.GetType()) >= 0)
                {
                    foreach (var cts in Instance.m_commonTextStorages)
                    {
                        cts.ExportToCsv(csv, sourceLanguage, translations, customStrings);
                    }
                }
            }
        }
		#endregion

		/// <summary>
		/// A null or empty key gives empty text; a key missing from the common dictionary comes
		/// back bracketed, so "menu_play" gives "[menu_play]".
		/// </summary>
		public static string GetText(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}

			string text = string.Empty;
			if (!TryGetText(key, out text))
			{
				return string.Format("[{0}]", key);
			}

			return text;
		}

		/// <summary>
		/// The arguments format the key, not the text: key "unit_{0}" with "3" looks up "unit_3".
		/// Without arguments the key is used as is.
		/// </summary>
		public static string GetText(string key, params string[] args)
		{
			if (string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}

			if (args.Length > 0)
			{
				key = string.Format(key, args);
			}
            return GetText(key);
		}

		/// <summary>
		/// Reads only the common dictionary for the current language; typed storages are not
		/// consulted. With no null guard here, a null key makes Dictionary throw
		/// ArgumentNullException.
		/// </summary>
		public static bool TryGetText(string key, out string text)
		{
            return Instance.m_commonTexts.TryGetValue(key, out text);
		}

        /// <summary>
        /// A missing key gives an empty string here, unlike the bracketed key GetText returns.
        /// </summary>
        public static string ParseAndFormat(string key, params object[] args)
        {
            var text = string.Empty;
            if (!TryParseAndFormat(key, out text, args))
            {
                return string.Empty;
            }
            return text;
        }

        /// <summary>
        /// Scratch builders shared by every call, hence the lock around their use.
        /// </summary>
        private static StringBuilder m_textBuilder = new StringBuilder();
        private static StringBuilder m_paramBuilder = new StringBuilder();
		private static object m_mutex = new object();
		/// <summary>
		/// Expands bracket tokens in the text for key. "[?]" with an ASCII or full-width question
		/// mark takes the next argument's ToString; "[-]" and "[ffffff]" are copied unchanged; any
		/// other "[name]" becomes GetText(name). Example: "Deal [?] to [boss]" with args {25} gives
		/// "Deal 25 to " followed by GetText("boss").
		/// </summary>
		public static bool TryParseAndFormat(string key, out string text, params object[] args)
		{
			string parseText;
			if (!TryGetText(key, out parseText))
			{
				text = string.Empty;
				return false;
			}

            // With no arguments no token is expanded, so "[boss]" stays literal.
            if (args.Length == 0)
            {
                text = parseText;
            }
            else
            {
                lock (m_mutex)
                {
                    m_textBuilder.Length = 0;
                    m_paramBuilder.Length = 0;

                    int contextParamIndex = 0;
                    StringBuilder builder = m_textBuilder;
                    for (int i = 0; i < parseText.Length; ++i)
                    {
                        char c = parseText[i];
                        // '[' only switches the target builder; a second '[' before ']' keeps
                        // collecting, so "[a[b]" names token "ab".
                        if (c == '[')
                        {
                            builder = m_paramBuilder;
                        }
                        else if (c == ']')
                        {
                            // A ']' with no open bracket yields an empty token, which GetText
                            // turns into empty text.
                            string textKey = m_paramBuilder.ToString();
                            string textWithParams = string.Empty;
                            if (textKey == "?" || textKey == "？")
                            {
                                // A "?" past the last argument becomes empty text instead of
                                // throwing.
                                if (contextParamIndex < args.Length)
                                {
                                    textWithParams = args[contextParamIndex++].ToString();
                                }
                            }
                            else if (textKey == "-" || textKey == "ffffff")
                            {
                                textWithParams = string.Format("[{0}]", textKey);
                            }
                            else
                            {
                                // A nested key that is not found comes back as "[name]"; its text
                                // is not expanded further, since GetText does no parsing.
                                textWithParams = GetText(textKey);
                            }
                            m_paramBuilder.Length = 0;
                            m_textBuilder.Append(textWithParams);
                            builder = m_textBuilder;
                        }
                        else
                        {
                            builder.Append(c);
                        }
                    }

                    // Characters after an unclosed '[' remain in the parameter builder and are
                    // left out of the result.
                    text = m_textBuilder.ToString();
                }
            }
			return true;
		}

		/// <summary>
		/// Short key used in localization paths, with Chinese mapping to "cn"; an unlisted value
		/// logs an error and falls back to "en".
		/// </summary>
		public static string GetLanguageKey(Language language)
		{
            switch(language)
            {
                case Common.Language.Russian: return "ru";
                case Common.Language.English: return "en";
                case Common.Language.French: return "fr";
                case Common.Language.Japanese: return "ja";
                case Common.Language.Chinese: return "cn";
                case Common.Language.German: return "de";
                case Common.Language.Spanish: return "es";
                case Common.Language.Portuguese: return "pt";
            }
            Debug.LogError(string.Format("Case for {0} not implemented", language));
			return "en";
		}

        /// <summary>
        /// Language plus region, such as "pt_BR" for Portuguese; an unlisted value logs an error
        /// and falls back to "en_US".
        /// </summary>
        public static string GetLocaleKey(Language language)
        {
            switch (language)
            {
                case Common.Language.Russian: return "ru_RU";
                case Common.Language.English: return "en_US";
                case Common.Language.French: return "fr_FR";
                case Common.Language.Japanese: return "ja_JP";
                case Common.Language.Chinese: return "zh_CN";
                case Common.Language.German: return "de_DE";
                case Common.Language.Spanish: return "es_ES";
                case Common.Language.Portuguese: return "pt_BR";
            }
            Debug.LogError(string.Format("Case for {0} not implemented", language));
            return "en_US";
        }

        /// <summary>
        /// Linear search of m_storages for the storage whose exact runtime type matches the
        /// StorageType; logs and returns null when none does.
        /// </summary>
        private static ITextStorage GetStorage(StorageType storageType)
        {
            for (int i = 0; i < Instance.m_storages.Length; ++i )
            {
                var storage = Instance.m_storages[i];
                var st = storage.GetType();
                if ((storageType == StorageType.Units && st == typeof(UnitTextStorage)) ||
                    (storageType == StorageType.Achievments && st == typeof(AchievmentTextStorage)) ||
                    (storageType == StorageType.Abilities && st == typeof(AbilityTextStorage)) ||
					(storageType == StorageType.PassiveAbilities && st == typeof(PassiveAbilityTextStorage)) ||
                    (storageType == StorageType.Quests && st == typeof(QuestTextStorage)) ||
                    (storageType == StorageType.Dialogs && st == typeof(DialogTextStorage)) ||
                    (storageType == StorageType.Bosses && st == typeof(BossTextStorage)) ||
                    (storageType == StorageType.StoreItems && st == typeof(StoreItemTextStorage)) ||
					(storageType == StorageType.Buildings && st == typeof(BuildingTextStorage)) ||
					(storageType == StorageType.Chests && st == typeof(ChestTextStorage)) ||
                    (storageType == StorageType.LeaderBoards && st == typeof(LeaderboardTextStorage)) ||
					(storageType == StorageType.GameEpisodes && st == typeof(GameEpisodeTextStorage)) ||
					(storageType == StorageType.GameMissions && st == typeof(GameMissionTextStorage)))
                {
                    return storage;
                }
            }
            Debug.LogError(string.Format("Case for {0} not implemented", storageType));
            return null;
        }

        /// <summary>
        /// Disposes and clears the current common storages, reads the paths file, then creates and
        /// loads one CommonTextStorage per listed path and rebuilds the dictionary. If the paths
        /// file cannot be found, it logs an error and returns with the list empty.
        /// </summary>
        private void LoadAllCommonTexts()
        {
            // disposing

            if (m_commonTextStorages == null)
            {
                m_commonTextStorages = new List<CommonTextStorage>();
            }
            else
            {
                foreach (var v in m_commonTextStorages)
                {
                    v.Dispose();
               }
                m_commonTextStorages.Clear();
            }

            // read file with text paths

            TextAsset commonTextPathsAsset = null;
            // Same bundle-then-Resources lookup order as TryLoadFromAsset.
            var assetBundle = Logic.GameDataManager.instance == null ? null : Logic.GameDataManager.instance.assetBundle;
            if (assetBundle != null)
            {
                commonTextPathsAsset = assetBundle.Load(string.Format("localization/{0}", CommonTextPathsFileNameWithoutExtension), typeof(TextAsset)) as TextAsset;
            }

            if(commonTextPathsAsset == null)
            {
                commonTextPathsAsset = Resources.Load(string.Format("localization/{0}", CommonTextPathsFileNameWithoutExtension), typeof(TextAsset)) as TextAsset;
            }

            if (commonTextPathsAsset == null)
            {
                Debug.LogError(string.Format("Load '{0}' failed", CommonTextPathsFileName));
                return;
            }
            StringReader sr = new StringReader(commonTextPathsAsset.text);

            // read all paths and load text storages

            string textPath = sr.ReadLine();
            while(textPath != null)
            {
                // trim
                if (textPath.Length > 0)
                {
                    // Trims only when an end is whitespace, so "  menu  " becomes "menu".
                    char firstChar = textPath[0];
                    char lastChar = textPath[textPath.Length - 1];
                    if (char.IsWhiteSpace(firstChar) || char.IsWhiteSpace(lastChar))
                    {
                        textPath = textPath.Trim();
                    }
                }

                // Blank lines and lines starting with "//" after trimming are skipped, so "  //
                // note" is a comment too.
                if (textPath.Length == 0 || textPath.StartsWith("//"))
                {
                    textPath = sr.ReadLine();
                    continue;
                }

                // The path template keeps its "{0}" placeholder and is passed as is, with the
                // listed path as the second argument.
                CommonTextStorage cts = CommonTextStorage.Create("assets/resources/localization/{0}/common/" + textPath, textPath);
                // The storage gets this object's language, while Load gets the static Language,
                // which reads the singleton.
                cts.Language = m_language;
                cts.Load(Language);
                m_commonTextStorages.Add(cts);

                textPath = sr.ReadLine();
            }

            CommonTextsToDictionary();
        }

      /// <summary>
      /// Typed storages in the fixed order that load, save, unload and export follow; a new storage
      /// field must appear here and in Init to take part.
      /// </summary>
      private void StoragesToList()
        {
            m_storages = new ITextStorage[]
        	{
        		m_units,
				m_achievments,
        		m_abilities,
				m_passiveAbilities,
        		m_quests,
        		m_dialogs,
        		m_bosses,
        		m_storeItems,
				m_buildings,
				m_chests,
                m_leaderboards,
				m_gameEpisodes,
				m_gameMissions
        	};
        }

        /// <summary>
        /// Merges every common storage for the current Language into m_commonTexts. The indexer
        /// overwrites, so a key present in several storages keeps the value from the later storage
        /// in the list.
        /// </summary>
        private void CommonTextsToDictionary()
        {
            m_commonTexts.Clear();
            foreach (var cts in m_commonTextStorages)
            {
                cts.ForeachPair(Language, (key, value) => m_commonTexts[key] = value.Value);
            }
        }

		public static void CreateFileWithTextAssetPaths()
		{
		}

        private void OnDeleteAssets(string[] deletedAssets)
        {
        }

        private void OnImportAssets(string[] importedAssets)
        {
        }
	}
}
