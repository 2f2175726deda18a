/*
 * Holds one chest's localized name and description for a single language, keyed by integer chest
 * id. TrySetValue routes loaded values to the "name" or "desc" field. CompareTo and BinarySearch
 * order and find entries by id, using a shared probe under a lock.
 */
namespace Veltelix.Common {
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    public class ChestText : IComparable<int>, ITextData<int, ChestText>, IComparable<ChestText> {
        public ChestText(int id) {
            this.m_id = id;
        }

        [SerializeField]
        private int m_id = -1;

        /// <summary>
        /// This is a static, unserialized probe whose id BinarySearch overwrites before each
        /// search.
        /// </summary>
        private static ChestText SearchHelper = new ChestText(0);

        public int Key { get { return this.m_id; } }

        [SerializeField]
        private string m_name = string.Empty;

        public string Name { get { return this.m_name; } }

        [SerializeField]
        private string m_desc = string.Empty;

        public string Desc { get { return this.m_desc; } }

        /// <summary>
        /// Copies the name with a "_copy" suffix, and the description unchanged. The target keeps
        /// its own id.
        /// </summary>
        public void CopyValueTo (ChestText other) {
            other.m_name = this.m_name + "_copy";
            other.m_desc = this.m_desc;
        }

        public int CompareTo (ChestText other) {
            if (other == null) {
                return -1;
            }

            return this.m_id.CompareTo(other.m_id);
        }

        public int CompareTo (int other) {
            return this.m_id.CompareTo(other);
        }

        /// <summary>
        /// fieldIndex is ignored. Only "desc" and "name" are accepted; anything else returns false.
        /// </summary>
        public bool TrySetValue (string fieldName, int fieldIndex, string value) {
            if (fieldName == ChestText.FieldName_desc) {
                this.m_desc = value;
            }else if (fieldName == ChestText.FieldName_name) {
                this.m_name = value;
            }else {
                return false;
            }
            return true;
           
        }

        /// <summary>
        /// Needs a list sorted by ascending id. It returns the match's index, or the complement of
        /// the insertion point when there is no match. The lock serializes writes to SearchHelper.
        /// </summary>
        public static int BinarySearch(int id, List<ChestText> items) {
            lock (SearchHelper) {
                SearchHelper.m_id = id;
                return items.BinarySearch(SearchHelper);
            }
        }

        #region field names'

        public const string FieldName_desc = "desc";
        public const string FieldName_name = "name";

        #endregion
    }
}
