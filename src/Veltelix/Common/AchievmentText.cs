/*
 * Holds one achievement's localized name, description and message, keyed by achievement id. Values
 * arrive by field name through TrySetValue. Entries kept in id-sorted lists are found with
 * BinarySearch through a shared, locked probe instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Veltelix.Common
{
    [Serializable]
    public class AchievmentText : IComparable<int>, ITextData<int, AchievmentText>, IComparable<AchievmentText>
    {
        public const string FieldName_name = "name";
        public const string FieldName_description = "description";
        /// <summary>
        /// Field name as it appears in text keys; it differs from the member name.
        /// </summary>
        public const string FieldName_wow_message = "wowMsg";
        
        [SerializeField]
        private int m_id = -1;
        [SerializeField]
        private string m_description = string.Empty;
        [SerializeField]
        private string m_name = string.Empty;
        [SerializeField]
        private string m_wow_message = string.Empty;
        
        public AchievmentText(int id)
        {
            m_id = id;
        }

        private static AchievmentText SearchHelper = new AchievmentText(0);
        
        public int Key
        {
            get
            {
                return m_id;
            }
        }
        
        public string Description
        {
            get { return m_description; }
        }
        
        public string Name
        {
            get { return m_name; }
        }

        public string WowMessage
        {
            get { return m_wow_message; }
        }

        /// <summary>
        /// Copies all three texts, suffixing the name with "_copy"; the id stays as it is.
        /// </summary>
        public void CopyValueTo(AchievmentText other)
        {
            other.m_description = m_description;
            other.m_name = m_name + "_copy";
            other.m_wow_message = m_wow_message;
        }

        #region --- IComparable<TextData> ---
        
        public int CompareTo(AchievmentText other)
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
        /// Each field holds a single text, so fieldIndex is ignored; unknown field names return
        /// false without changes.
        /// </summary>
        public bool TrySetValue(string fieldName, int fieldIndex, string value)
        {
            switch(fieldName)
            {
                case FieldName_name:
                    m_name = value;
                    break;

                case FieldName_description:
                    m_description = value;
                    break;

                case FieldName_wow_message:
                    m_wow_message = value;
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The list must be sorted by id, and the lock guards the shared probe whose id is
        /// overwritten on each call. The result follows List.BinarySearch: the index of the match,
        /// or the complement of the insertion point.
        /// </summary>
        public static int BinarySearch(int id, List<AchievmentText> items)
        {
            // thread safe code
            lock(SearchHelper)
            {
                SearchHelper.m_id = id;
                return items.BinarySearch(SearchHelper); 
            }
        }
    }
}
