/*
 * Stores localized ability texts keyed by ability id. Each AbilityText holds a growing list of
 * name and description pairs, one per field index. These are filled from keys such as
 * "ability_12_desc_0", which TryParseKey splits into id, field name and index. AbilityTextStorage
 * plugs into TextStorageBase by supplying the asset path, key prefix, entry creation and sorted
 * lookup. It also supplies writers that turn entries back into key/value lines or CSV rows, one
 * row per field and index, with a column for each translation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Veltelix.Common
{
    /// <summary>
    /// Entries are ordered by id, which BinarySearch relies on; CopyValueTo does not copy the id.
    /// </summary>
    [Serializable]
    public class AbilityText : ITextData<int, AbilityText>, IComparable<int>, IComparable<AbilityText>
    {
        public const string FieldName_desc = "desc";
        public const string FieldName_name = "name";

        #region --- Fields ---
        // ============================= //
        // FIELDS
        // ============================= //

        [SerializeField]
        private int m_id = -1;
        [SerializeField]
        private List<Item> m_texts = new List<Item>();

        #endregion
        
        #region --- Creation ---
        // ============================ //
        // CREATION/DESTRUCTION/LIFETIME
        // ============================ //

        public AbilityText(int id)
        {
            m_id = id;
        }

        #endregion
        #region --- Properties ---
        // ============================ //
        // PROPERTIES
        // ============================ //

        public int Key  
        {
            get {
                return m_id;
            }
        }

        #region --- ITextData ---

        /// <summary>
        /// Number of field indexes created so far, including those added by Get.
        /// </summary>
        public int Count
        {
            get { return m_texts.Count; }
        }

        /// <summary>
        /// Returns null for a negative index. Otherwise it grows the list with empty items until
        /// the index exists, so reading a high index creates entries. Example: Get(2) on an empty
        /// list adds three items and returns the last.
        /// </summary>
        public Item Get(int index)
        {
            if (index < 0)
                return null;
            
            if (index < m_texts.Count)
            {
                return m_texts[index];
            }
            
            while (index >= m_texts.Count)
            {
                m_texts.Add(new Item());
            }
            
            return m_texts[index];
        }


        public void Remove(int index)
        {
            
        }

        #endregion

        #endregion

        #region --- Methodes ---
        // ============================ //
        // METHODES
        // ============================ //
        
        private static AbilityText SearchHelper = new AbilityText(0);
        
        /// <summary>
        /// The list must be sorted by id. A shared probe takes the key as its id, and
        /// List.BinarySearch returns the match index or the bitwise complement of the insertion
        /// point. The lock keeps concurrent callers from overwriting the probe's id mid-search.
        /// </summary>
        public static int BinarySearch(int id, List<AbilityText> items)
        {
            // thread safe code
            lock(SearchHelper)
            {
                SearchHelper.m_id = id;
                return items.BinarySearch(SearchHelper); 
            }
        }
        #region --- IComparable<AbilityText> ---

        /// <summary>
        /// Replaces other's items with copies of these, with names suffixed "_copy"; other keeps
        /// its own id.
        /// </summary>
        public void CopyValueTo(AbilityText other)
        {
            other.m_texts.Clear();

            for (int i = 0; i < Count; ++i)
            {
                var item = new Item();
                item.Name = this.m_texts[i].Name + "_copy";
                item.Desc = this.m_texts[i].Desc;
                other.m_texts.Add(item);
            }
        }

        /// <summary>
        /// Orders by id alone; a null other compares as greater than this entry.
        /// </summary>
        public int CompareTo(AbilityText other)
        {
            if (other == null)
                return -1;

            return m_id.CompareTo(other.m_id);
        }

        public int CompareTo(int other)
        {
            return m_id.CompareTo(other);
        }

        #endregion

        /// <summary>
        /// fieldIndex selects the item, which Get creates on demand. Field names other than "desc"
        /// and "name" return false and change nothing.
        /// </summary>
        public bool TrySetValue(string fieldName, int fieldIndex, string value)
        {
            if (fieldName == FieldName_desc)
            {
                Get(fieldIndex).Desc = value;
            }
            else
                if (fieldName == FieldName_name)
                {
                    Get(fieldIndex).Name = value;
                }
                else
                {
                    return false;
                }

            return true;
        }

        #endregion

        #region --- Internal Types ---
        // ============================ //
        // CLASS/STRUCS/ENUMS
        // ============================ //
        
        [Serializable]
        public class Item
        {
            [SerializeField]
            private string m_name = string.Empty;
            [SerializeField]
            private string m_desc = string.Empty;

            public string Name
            {
                get { return m_name; }
                set { m_name = value; }
            }

            public string Desc
            {
                get { return m_desc; }
                set { m_desc = value; }
            }
        }

        #endregion
    }

    [Serializable]
    public class AbilityTextStorage : TextStorageBase<int, AbilityText>
    {
        #region --- Constructors ---
        // ============================ //
        // CONSTRUCTORS
        // ============================ //

        public AbilityTextStorage()
        {
        }

        #endregion

        #region --- Protected Methods Impletation ---
        // ============================ //
        // METHODS OVERRIDEN
        // ============================ //

        protected override string AssetPath
        {
            get
            {
                return @"assets/resources/localization/{0}/abilities.txt";
            }
        }

        protected override string KeyPrefix
        {
            get
            {
                // Must equal the first segment of every key, as TryParseKey checks.
                return "ability";
            }
        }

        protected override string CsvLinePath
        {
            get
            {
                return "Abilities/";
            }
        }

        protected override AbilityText CreateValue(int key)
        {
            return new AbilityText(key);
        }

        protected override int BinarySearch(int key, List<AbilityText> values)
        {
            return AbilityText.BinarySearch(key, values);
        }

        protected override bool TrySetValue(Language language, string key, string value)
        {
            int id = -1;
            string fieldName = string.Empty;
            int fieldIndex = 0;

            // Parse failures are logged here, while an unknown field name only makes the entry's
            // TrySetValue return false.
            if (!TryParseKey(key, out id, out fieldName, out fieldIndex))
            {
                UnityEngine.Debug.LogError(string.Format("Parse Key '{0}' failed", key));
                return false;
            }
            
            return this[language, id].TrySetValue(fieldName, fieldIndex, value);
        }
        

        protected override void WriteValueToFile(AbilityText value, Action<string> writeLine)
        {
            int key = value.Key;

            // Ids unknown to AbilityData are left out of the written file.
            if (!AbilityData.Exist(key))
                return;

            // All description lines come first, then all name lines, each keyed by id, field name
            // and index.
            for (int i = 0; i < value.Count; ++i)
            {
                writeLine(GetKeyValueLine(key, AbilityText.FieldName_desc, i, value.Get(i).Desc));
            }

            for (int i = 0; i < value.Count; ++i)
            {
                writeLine(GetKeyValueLine(key, AbilityText.FieldName_name, i, value.Get(i).Name));
            }
        }

        /// <summary>
        /// Row layout: key, source-language text, one column per translation in the order given,
        /// then a description column that GetDescriptionString leaves empty.
        /// </summary>
        protected override void WriteValueToCsvFile(int key, Action<string> write, Action writeLineEnd, Language sourceLanguage, Language[] translations)
        {
            AbilityText textsSource = this[sourceLanguage, key];
            string description = GetDescriptionString(key);

            for (int i = 0; i < textsSource.Count; ++i)
            {
                write(GetKeyForCsvFile(key, AbilityText.FieldName_desc, i));
                write(textsSource.Get(i).Desc);

                // Get on a translation grows its item list to the source's count, so exporting
                // creates empty items in translations that had fewer.
                foreach (var language in translations)
                    write(this[language, key].Get(i).Desc);

                write(description);
                writeLineEnd();
            }

            for (int i = 0; i < textsSource.Count; ++i)
            {
                write(GetKeyForCsvFile(key, AbilityText.FieldName_name, i));
                write(textsSource.Get(i).Name);

                foreach (var language in translations)
                    write(this[language, key].Get(i).Name);

                write(description);
                writeLineEnd();
            }
        }

        #endregion

        #region --- Methodes ---

        private string GetDescriptionString(int key)
        {
            return string.Empty;
        }

        /// <summary>
        /// Expects exactly four '_' parts: prefix, numeric id, field name, numeric index. Example:
        /// "ability_12_desc_0" yields id 12, field "desc", index 0. A field name containing '_'
        /// produces more parts and is rejected.
        /// </summary>
        private bool TryParseKey(string key, out int id, out string fieldName, out int fieldIndex)
        {
            id = -1;
            fieldName = string.Empty;
            fieldIndex = 0;

            if(string.IsNullOrEmpty(key))
                return false;

            var items = key.Split('_');
            // Only a wrong part count is logged here; a wrong prefix or non-numeric part fails
            // quietly and is logged by the caller.
            if (items.Length != 4)
            {
                UnityEngine.Debug.LogError("Unexpected key format: " + key);
                return false;
            }

            if(items[0] != KeyPrefix)
                return false;

            if(!int.TryParse(items[1], out id))
                return false;

            fieldName = items[2];

            if (!int.TryParse(items[3], out fieldIndex))
                return false;

            return true;
        }

        #endregion
    }
}
