/*
 * Holds one building's localized name for a single language, keyed by integer building id. Entries
 * compare by id so a sorted list can be searched with BinarySearch, which reuses a shared probe
 * under a lock. TrySetValue only accepts the name field.
 */
namespace Veltelix.Common {
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    public class BuildingText : IComparable<int>, ITextData<int, BuildingText>, IComparable<BuildingText> {
        public BuildingText(int id) {
            this.m_id = id;
        }

        [SerializeField]
        private int m_id = -1;

        /// <summary>
        /// This is a static, unserialized probe whose id BinarySearch overwrites before each
        /// search.
        /// </summary>
        private static BuildingText SearchHelper = new BuildingText(0);

        public int Key { get { return this.m_id; } }

        [SerializeField]
        private string m_name = string.Empty;

        public string Name { get { return this.m_name; } }

        /// <summary>
        /// Copies only the name, with a "_copy" suffix added. The target keeps its own id.
        /// </summary>
        public void CopyValueTo (BuildingText other) {
            other.m_name = this.m_name + "_copy";
        }

        public int CompareTo (BuildingText other) {
            if (other == null) {
                return -1;
            }

            return this.m_id.CompareTo(other.m_id);
        }

        public int CompareTo (int other) {
            return this.m_id.CompareTo(other);
        }

        /// <summary>
        /// fieldIndex is ignored. Any field other than "name" returns false and changes nothing.
        /// </summary>
        public bool TrySetValue (string fieldName, int fieldIndex, string value) {
            if (fieldName == BuildingText.FieldName_name) {
                this.m_name = value;
            }else {
                return false;
            }
            return true;
           
        }

        /// <summary>
        /// Returns the match's index, or the complement of the insertion point when there is no
        /// match. The list must be sorted by ascending id. The lock serializes writes to the shared
        /// SearchHelper.
        /// </summary>
        public static int BinarySearch(int id, List<BuildingText> items) {
            lock (SearchHelper) {
                SearchHelper.m_id = id;
                return items.BinarySearch(SearchHelper);
            }
        }

        #region field names'

        public const string FieldName_name = "name";

        #endregion
    }
}
