/*
 * Holds one general localized string, a value looked up by a string key, for a single language.
 * TrySetValue stores whatever value it receives. Entries compare by key, so a list sorted with the
 * same comparison can be searched with BinarySearch through a shared, locked probe.
 */
namespace Veltelix.Common {
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    public class CommonText : ITextData<string, CommonText>, IComparable<string>, IComparable<CommonText> {
        public CommonText(string key) {
            this.m_key = key;
        }

        [SerializeField]
        private string m_key = string.Empty;

        /// <summary>
        /// This is a static, unserialized probe whose key BinarySearch overwrites before each
        /// search.
        /// </summary>
        private static CommonText SearchHelper = new CommonText(string.Empty);

        public string Key { get { return this.m_key; } }

        [SerializeField]
        private string m_value = string.Empty;

        public string Value { get { return this.m_value; } }

        /// <summary>
        /// Unlike the other text types, this copies the key as well, and adds no suffix to the
        /// value.
        /// </summary>
        public void CopyValueTo (CommonText other) {
            other.m_key = this.m_key;
            other.m_value = this.m_value;
        }

        public int CompareTo (CommonText other) {
            if (other == null) {
                return -1;
            }

            // String.CompareTo compares using the current culture, so the list must have been
            // sorted under that same comparison for BinarySearch to find entries.
            return this.m_key.CompareTo(other.m_key);
        }

        public int CompareTo (string other) {
            return this.m_key.CompareTo(other);
        }

        /// <summary>
        /// The field name and index are ignored; every call overwrites the value and returns true.
        /// </summary>
        public bool TrySetValue (string fieldName, int fieldIndex, string value) {
            this.m_value = value;
            return true;
           
        }

        /// <summary>
        /// Returns the match's index, or the complement of the insertion point when there is no
        /// match. The lock serializes writes to the shared SearchHelper.
        /// </summary>
        public static int BinarySearch(string key, List<CommonText> items) {
            lock (SearchHelper) {
                SearchHelper.m_key = key;
                return items.BinarySearch(SearchHelper);
            }
        }
    }
}
