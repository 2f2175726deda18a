/*
 * Holds localized texts as one list per language, each kept sorted by key so that subclasses can
 * binary-search it. A language's list is filled lazily from a key/value text asset the first time
 * that language is touched. GetItems is the hub: it triggers Load while a language is NotLoaded.
 * Load marks the language Loading before parsing, so the indexer calls made from the subclass's
 * TrySetValue do not reload it. The indexer creates and inserts missing entries, while TryGetValue
 * only looks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Veltelix.Common
{
    /// <summary>
    /// 文本存储数据的基础类
    /// </summary>
    /// <typeparam name="TKey">键类型</typeparam>
    /// <typeparam name="TValue">值类型</typeparam>
    [Serializable]
    public abstract class TextStorageBase<TKey, TValue> : IDisposable, ITextStorage, ITextStorage<TKey, TValue>
        where TKey : IComparable<TKey>
        where TValue : class, ITextData<TKey, TValue>, IComparable<TKey>, IComparable<TValue>
    {
        /// <summary>
        /// Enum order drives LoadAll, SaveAll, Copy and GetAssetPaths, and (int)language indexes
        /// m_status, so the Language values must run from zero without gaps.
        /// </summary>
        public static readonly Language[] LanguageValues = (Language[])Enum.GetValues(typeof(Language));

        /// <summary>
        /// 当前语言
        /// </summary>
        public Language Language
        {
            get { return m_language; }
            set { m_language = value; }
        }

        /// <summary>
        /// 数据访问，如果不存在则会自动创建并且添加
        /// </summary>
        /// <param name="language">语言</param>
        /// <param name="key">键值</param>
        /// <returns>值实例</returns>
        public TValue this[Language language, TKey key]
        {
            // A miss creates the value, appends it and re-sorts the whole list so later binary
            // searches stay valid; a plain read can therefore grow the storage and load the
            // language.
            get
            {
                var items = GetItems(language);
                var index = BinarySearch(key, items);
                if (index < 0)
                {
                    var value = CreateValue(key);
                    items.Add(value); items.Sort();
                    return value;
                }

                return items[index];
            }
        }

        /// <summary>
        /// 数据访问，如果不存在则会自动创建并且添加
        /// </summary>
        /// <param name="key">键值</param>
        /// <returns>值实例</returns>
        public TValue this[TKey key]
        {
            get { return this[m_language, key]; }
        }

        /// <summary>
        /// 尝试获取特定值
        /// </summary>
        /// <param name="language">语言</param>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        /// <returns>获取是否成功</returns>
        public bool TryGetValue(Language language, TKey key, out TValue value)
        {
            var items = GetItems(language);
            var index = BinarySearch(key, items);
            // Never creates entries; value is null whenever false is returned.
            value = null;
            if (index < 0)
                return false;
            value = items[index];
            return true;
        }

        /// <summary>
        /// 尝试获取特定值
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        /// <returns>获取是否成功</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            return TryGetValue(m_language, key, out value);
        }

        /// <summary>
        /// 复制文本
        /// </summary>
        /// <param name="language">语言</param>
        /// <param name="srcKey">源键</param>
        /// <param name="dstKey">目标键</param>
        public void Copy(Language language, TKey srcKey, TKey dstKey)
        {
            // Both keys go through the indexer, so a missing source or target is created first;
            // what gets copied is decided by the value type.
            var src = this[language, srcKey];
            src.CopyValueTo(this[language, dstKey]);
        }

        /// <summary>
        /// 复制文本
        /// </summary>
        /// <param name="srcKey">源键</param>
        /// <param name="dstKey">目标键</param>
        public void Copy(TKey srcKey, TKey dstKey)
        {
            // Loads every language it touches.
            foreach (var language in LanguageValues)
                Copy(language, srcKey, dstKey);
        }

        /// <summary>
        /// 遍历所有键与文本，并执行特定操作
        /// </summary>
        /// <param name="action">操作</param>
        public void ForeachPair(Language language, Action<TKey, TValue> action)
        {
            // A null action is ignored; otherwise values arrive in ascending key order, after the
            // language is loaded if needed.
            if (action == null)
                return;

            var items = GetItems(language);
            foreach (var value in items)
                action.Invoke(value.Key, value);
        }

        /// <summary>
        /// 移除
        /// </summary>
        /// <param name="key">键</param>
        public void Remove(TKey key)
        {
        }

        /// <summary>
        /// 载入
        /// </summary>
        /// <param name="language">语言</param>
        public bool Load(Language language)
        {
            var assetPath = GetTextAssetPath(language);
            // A null or empty path fails without touching the status, so GetItems tries again on
            // the next access.
            if (string.IsNullOrEmpty(assetPath))
                return false;

            // Resources.Load and asset bundle paths are relative to the Resources folder and carry
            // no extension, so both parts are stripped case-insensitively; the unit format
            // assets/resources/localization/{0}/units.txt becomes localization/<language
            // key>/units.
            const string ResourcePrefix = "assets/resources/";
            if (assetPath.StartsWith(ResourcePrefix, StringComparison.OrdinalIgnoreCase))
                assetPath = assetPath.Remove(0, ResourcePrefix.Length);

            const string TextExtension = ".txt";
            if (assetPath.EndsWith(TextExtension, StringComparison.OrdinalIgnoreCase))
                assetPath = assetPath.Remove(assetPath.Length - TextExtension.Length);

            TextAsset asset = null;
            // The game's asset bundle takes priority, and Resources is only the fallback.
            var assetBundle = Logic.GameDataManager.instance == null ? null : Logic.GameDataManager.instance.assetBundle;
            if (assetBundle != null)
                asset = assetBundle.Load(assetPath, typeof(TextAsset)) as TextAsset;

            if (asset == null)
                asset = Resources.Load(assetPath, typeof(TextAsset)) as TextAsset;

            // A missing asset fails with the status unchanged and is logged only in the editor.
            if (asset == null)
            {
                if (Application.isEditor)
                    Debug.LogError(string.Format("Load TextAsset at path {0} failed", assetPath));
                return false;
            }

            // Loading must be set before Unload and parsing, so that Unload clears the list
            // without resetting the status, and GetItems, reached through TrySetValue and the
            // indexer, does not call Load again.
            m_status[(int)language] = Status.Loading;
            Unload(language);

            using (var reader = new KeyValueReader(asset))
            {
                string key;
                string value;
                while (reader.ReadLine(out key, out value))
                {
                    // Lines without a key are skipped; a line the subclass rejects is logged and
                    // loading continues.
                    if (string.IsNullOrEmpty(key))
                        continue;

                    if (!TrySetValue(language, key, value))
                        Debug.LogError(string.Format("Set value failed. Key: {0}, Value: {1}", key, value));
                }
            }

            GetItems(language).Sort();

            m_status[(int)language] = Status.Loaded;
            return true;
        }

        /// <summary>
        /// 载入所有语言的文本
        /// </summary>
        public bool LoadAll()
        {
            // &= keeps later languages loading after a failure; the result is true only when every
            // language loaded.
            var retVal = true;
            foreach (var language in LanguageValues)
                retVal &= Load(language);
            return retVal;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="language">语言</param>
        public void Save(Language language)
        {
        }

        /// <summary>
        /// 保存所有语言的文本
        /// </summary>
        public void SaveAll()
        {
            foreach (var language in LanguageValues)
                Save(language);
        }

        /// <summary>
        /// 导出为CSV文件
        /// </summary>
        /// <param name="writer">CSV Writer</param>
        /// <param name="sourceLanguage">源语言</param>
        /// <param name="translations">目标语言</param>
        /// <param name="customStrings">自定义的字符串</param>
        public void ExportToCsv(CsvWriter writer, Language sourceLanguage, Language[] translations, string[] customStrings)
        {
        }
        #region ITextMap的实现

        /// <summary>
        /// 获取文本资源的路径
        /// </summary>
        /// <param name="language">语言</param>
        /// <returns>路径</returns>
        protected virtual string GetTextAssetPath(Language language)
        {
            // The {0} in AssetPath receives the language key.
            return string.Format(AssetPath, language.GetLanguageKey());
        }

        /// <summary>
        /// 获取Key-Value形式的行
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="fieldName">字段名</param>
        /// <param name="fieldIndex">字段索引</param>
        /// <param name="value">值</param>
        /// <returns>Key-Value形式的行</returns>
        protected string GetKeyValueLine(int key, string fieldName, int fieldIndex, string value)
        {
            // Produces prefix_key_field_index, a tab, then the value; KeyPrefix unit, key 5, field
            // name, index 0 and text Sword give unit_5_name_0 followed by a tab and Sword.
            return string.Format("{0}_{1}_{2}_{3}\t{4}", KeyPrefix, key, fieldName, fieldIndex, value);
        }

        /// <summary>
        /// 获取Key-Value形式的行，Field Index为0
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="fieldName">字段名</param>
        /// <param name="value">值</param>
        /// <returns>Key-Value形式的行</returns>
        protected string GetKeyValueLine(int key, string fieldName, string value)
        {
            return GetKeyValueLine(key, fieldName, 0, value);
        }

        /// <summary>
        /// 获取CSV文件中使用的键
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="fieldName">字段名</param>
        /// <param name="fieldIndex">字段索引</param>
        /// <returns>用于CSV文件中的键</returns>
        protected string GetKeyForCsvFile(int key, string fieldName, int fieldIndex)
        {
            // Without a CSV path the key stands alone; otherwise the path is prepended, with a
            // slash added only when the path lacks one, so Units and Units/ both give
            // Units/unit_5_desc_0.
            if (string.IsNullOrEmpty(CsvLinePath))
                return string.Format("{0}_{1}_{2}_{3}", KeyPrefix, key, fieldName, fieldIndex);
            return CsvLinePath[CsvLinePath.Length - 1] != '/'
                       ? string.Format("{0}/{1}_{2}_{3}_{4}", CsvLinePath, KeyPrefix, key, fieldName, fieldIndex)
                       : string.Format("{0}{1}_{2}_{3}_{4}", CsvLinePath, KeyPrefix, key, fieldName, fieldIndex);
        }

        /// <summary>
        /// 获取CSV文件中使用的键, Field Index为0
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="fieldName">字段名</param>
        /// <returns>用于CSV文件中的键</returns>
        protected string GetKeyForCsvFile(int key, string fieldName)
        {
            return GetKeyForCsvFile(key, fieldName, 0);
        }

        /// <summary>
        /// 卸载特定语言的文本
        /// </summary>
        /// <param name="language">语言</param>
        public void Unload(Language language)
        {
            // Clears a list only once it has begun loading; the status goes back to NotLoaded only
            // from Loaded, so Load can call this while Loading without losing its mark.
            if (m_status[(int)language] != Status.NotLoaded)
                GetItems(language).Clear();
            if (m_status[(int)language] == Status.Loaded)
                m_status[(int)language] = Status.NotLoaded;
        }
        #endregion

        /// <summary>
        /// 卸载所有语言
        /// </summary>
        private void UnloadAll()
        {
            foreach (var language in LanguageValues)
                Unload(language);
        }

        #region 需要子类覆写

        /// <summary>
        /// 文本资源路径格式
        /// </summary>
        protected abstract string AssetPath { get; }

        /// <summary>
        /// String Key的前缀
        /// </summary>
        protected abstract string KeyPrefix { get; }

        /// <summary>
        /// CSV行的路径
        /// </summary>
        protected abstract string CsvLinePath { get; }

        /// <summary>
        /// 根据一个键创建值
        /// </summary>
        /// <param name="key">键</param>
        /// <returns>创建的值</returns>
        protected abstract TValue CreateValue(TKey key);

        /// <summary>
        /// 二分搜索查找特定键所在的位置
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="values">搜索的列表</param>
        /// <returns>所在位置，负数表示没找到</returns>
        protected abstract int BinarySearch(TKey key, List<TValue> values);

        /// <summary>
        /// 尝试设置值
        /// </summary>
        /// <param name="language">语言</param>
        /// <param name="key">KeyValue形式的键</param>
        /// <param name="value">KeyValue形式的值</param>
        protected abstract bool TrySetValue(Language language, string key, string value);

        /// <summary>
        /// 将值写入文件
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="writeLine">写入一行的函数</param>
        protected abstract void WriteValueToFile(TValue value, Action<string> writeLine);

        /// <summary>
        /// 将值写入CSV文件
        /// </summary>
        /// <param name="key">列的键</param>
        /// <param name="write">写入函数</param>
        /// <param name="writeLineEnd">写入行尾函数</param>
        /// <param name="sourceLanguage">源语言</param>
        /// <param name="translations">所有翻译的语言代码</param>
        protected abstract void WriteValueToCsvFile(TKey key, Action<string> write, Action writeLineEnd,
                                                    Language sourceLanguage, Language[] translations);

        #endregion

        #region 字段与RO属性

        [SerializeField] Language m_language = Language.English;
        [SerializeField] Status[] m_status = new Status[LanguageValues.Length]; // as dictionary key the enum allocates so often
        /// <summary>
        /// Each language has its own serialized list field, and GetItems maps each Language to one
        /// of them.
        /// </summary>
        [SerializeField] List<TValue> m_itemsRu = new List<TValue>();
        [SerializeField] List<TValue> m_itemsEn = new List<TValue>();
        [SerializeField] List<TValue> m_itemsCh = new List<TValue>();
        [SerializeField] List<TValue> m_itemsJp = new List<TValue>();
        [SerializeField] List<TValue> m_itemsFr = new List<TValue>();
        [SerializeField] List<TValue> m_itemsDe = new List<TValue>();
        [SerializeField] List<TValue> m_itemsEs = new List<TValue>();
        [SerializeField] List<TValue> m_itemsPt = new List<TValue>();
        LinkedList<Language> m_ignoreImport = new LinkedList<Language>();

        enum Status
        {
            NotLoaded = 0,
            Loading,
            Loaded,
        }

        #endregion

        #region 辅助方法

        /// <summary>
        /// 获取特定语言的Items
        /// </summary>
        /// <param name="language">语言</param>
        /// <returns>Items</returns>
        List<TValue> GetItems(Language language)
        {
            // Loads lazily on first access; a failed load leaves NotLoaded, so every access
            // retries it.
            if (m_status[(int)language] == Status.NotLoaded)
                Load(language);

            switch (language)
            {
                case Language.Russian: return m_itemsRu;
                case Language.English: return m_itemsEn;
                case Language.Chinese: return m_itemsCh;
                case Language.Japanese: return m_itemsJp;
                case Language.French: return m_itemsFr;
                case Language.German: return m_itemsDe;
                case Language.Spanish: return m_itemsEs;
                case Language.Portuguese: return m_itemsPt;
                // A language without a list gets a fresh empty list each time, and anything added
                // to it is not kept.
                default:
                    Debug.LogError(string.Format("Case for {0} not implemented", language));
                    return new List<TValue>();
            }
        }

        /// <summary>
        /// 获取所有资源路径
        /// </summary>
        /// <returns>资源路径列表</returns>
        string[] GetAssetPaths()
        {
            // One path per Language, in enum order.
            var retVal = new string[LanguageValues.Length];
            for (int i = 0; i < LanguageValues.Length; i++)
                retVal[i] = GetTextAssetPath(LanguageValues[i]);
            return retVal;
        }

        /// <summary>
        /// Rewrites embedded line breaks in place: each LF before the last character becomes a
        /// literal backslash-n and each CR is dropped, with copying into a builder starting only at
        /// the first break. A break in the last position stops the scan; if it was the only break
        /// the line is returned untouched, otherwise that break is left out. For example, a, CR,
        /// LF, b becomes a, backslash, n, b.
        /// </summary>
        void TerminateEndOfLineMarker(ref string line)
        {
            if (string.IsNullOrEmpty(line))
                return;
            System.Text.StringBuilder builder = null;
            for (int i = 0; i < line.Length; ++i)
            {
                var character = line[i];
                if (character != '\n' && character != '\r')
                {
                    if (builder != null)
                        builder.Append(character);
                }
                else
                {
                    var containsEnd = i == line.Length - 1;
                    if (containsEnd)
                        break;

                    if (builder == null)
                    {
                        builder = new System.Text.StringBuilder(line.Length + 4);
                        builder.Append(line, 0, i);
                    }

                    if (line[i] == '\n')
                        builder.Append("\\n");
                }
            }

            if (builder != null)
                line = builder.ToString();
        }

        #endregion

        #region Impot & Dispose

        void OnImportAssets(string[] importedAssets)
        {
        }

        public void Dispose()
        {
        }
        #endregion
    }
}
