/*
 * Stores one unit's localized name and description under an integer id, ordered by that id so
 * storage lists can be sorted and binary-searched. TrySetValue fills the fields from parsed text
 * lines. BinarySearch probes a list with one shared instance instead of allocating a probe for
 * each search.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Veltelix.Common
{
    /// <summary>
    /// UnitText
    /// </summary>
    [Serializable]
    public class UnitText : IComparable<int>, ITextData<int, UnitText>, IComparable<UnitText>
    {
        public const string FieldName_desc = "desc";
        public const string FieldName_name = "name";

        private static UnitText SearchHelper = new UnitText(0);

        public UnitText(int id)
        {
            m_id = id;
        }

        public int Key
        {
            get { return m_id; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string Desc
        {
            get { return m_desc; }
        }

        #region ITextValue的实现

        public void CopyValueTo(UnitText other)
        {
            // The target's name becomes the source name with _copy appended, and the description
            // is copied unchanged.
            other.m_name = m_name + "_copy";
            other.m_desc = m_desc;            
        }
        #endregion

        #region IComparable<int>的实现

        public int CompareTo(UnitText other)
        {
            // A null other compares as greater, so null entries sort after all values.
            if (other == null)
                return -1;
            return m_id.CompareTo(other.m_id);
        }

        public int CompareTo(int other)
        {
            return m_id.CompareTo(other);
        }

        #endregion

        public bool TrySetValue(string fieldName, int fieldIndex, string value)
        {
            // fieldIndex is ignored; only desc and name are accepted, and any other field name
            // returns false.
            if (fieldName == FieldName_desc)
                m_desc = value;
            else if (fieldName == FieldName_name)
                m_name = value;
            else
                return false;
            return true;
        }

        /// <summary>
        /// 二分法查找ID所在的位置，这个方法不会产生GC垃圾，可以大量调用
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="items">文本集合</param>
        /// <returns>所在下标，负数指示不存在</returns>
        public static int BinarySearch(int id, List<UnitText> items)
        {
            // The probe is shared, so the lock keeps its id from changing between setting it and
            // searching; List.BinarySearch compares through CompareTo(UnitText) and returns the
            // bitwise complement of the insertion point when the id is absent.
            lock (SearchHelper)
            {
                SearchHelper.m_id = id;
                return items.BinarySearch(SearchHelper);
            }
        }

        [SerializeField] int m_id = -1;
        [SerializeField] string m_name = string.Empty;
        [SerializeField] string m_desc = string.Empty;
    }
}
