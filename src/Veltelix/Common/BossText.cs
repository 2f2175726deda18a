/*
 * Holds one boss's localized strings for a single language, keyed by integer boss id. These are a
 * name, a popup message and a hint, plus four indexed text lists (briefing, victory,
 * victory-after-chest and defeat), each with a parallel names list. TrySetValue is the only write
 * path apart from CopyValueTo. It maps a field-name constant and index onto the matching field,
 * growing lists as needed. All other members expose read-only values. Entries compare by id, so a
 * list sorted by id can be searched with BinarySearch, which reuses one shared probe instance
 * under a lock.
 */
namespace Veltelix.Common {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using UnityEngine;

    [Serializable]
    public class BossText : IComparable<int>, ITextData<int, BossText>, IComparable<BossText> {
        public BossText(int id) {
            this.m_id = id;
        }

        /// <summary>
        /// Unity serializes this private field. The -1 default is overwritten by the constructor
        /// for every entry built through it.
        /// </summary>
        [SerializeField]
        private int m_id = -1;

        /// <summary>
        /// This is a static, unserialized probe whose id BinarySearch overwrites on every call. It
        /// exists only to be compared against list items.
        /// </summary>
        private static BossText SearchHelper = new BossText(0);

        public int Key { get { return this.m_id; } }

        [SerializeField]
        private string m_name = string.Empty;

        public string Name { get { return this.m_name; } }

        [SerializeField]
        private string m_popupMsg = string.Empty;

        public string PopupMsg { get { return this.m_popupMsg; } }

        [SerializeField]
        private string m_hint = string.Empty;

        public string Hint { get { return this.m_hint; } }

        /// <summary>
        /// Position i in each list holds the value whose key ended in index i. The parallel names
        /// list uses the same positions.
        /// </summary>
        [SerializeField]
        private List<string> m_briefingTexts = new List<string>();

        /// <summary>
        /// AsReadOnly returns a new wrapper on every access. The wrapper shows later changes to the
        /// underlying list but does not let callers add or replace items.
        /// </summary>
        public ReadOnlyCollection<string> BriefingTexts { get { return this.m_briefingTexts.AsReadOnly(); } }

        [SerializeField]
        private List<string> m_briefingNames = new List<string>();

        public ReadOnlyCollection<string> BriefingNames { get { return this.m_briefingNames.AsReadOnly(); } }
        
        [SerializeField]
        private List<string> m_victoryTexts = new List<string>();

        public ReadOnlyCollection<string> VictoryTexts { get { return this.m_victoryTexts.AsReadOnly(); } }

        [SerializeField]
        private List<string> m_victoryNames = new List<string>();

        public ReadOnlyCollection<string> VictoryNames { get { return this.m_victoryNames.AsReadOnly(); } }

        [SerializeField]
        private List<string> m_victoryAfterChestTexts = new List<string>();

        public ReadOnlyCollection<string> VictoryAfterChestTexts { get { return this.m_victoryAfterChestTexts.AsReadOnly(); } }

        [SerializeField]
        private List<string> m_victoryAfterChestNames = new List<string>();

        public ReadOnlyCollection<string> VictoryAfterChestNames { get { return this.m_victoryAfterChestNames.AsReadOnly(); } }

        [SerializeField]
        private List<string> m_defeatTexts = new List<string>();

        public ReadOnlyCollection<string> DefeatTexts { get { return this.m_defeatTexts.AsReadOnly(); } }

        [SerializeField]
        private List<string> m_defeatNames = new List<string>();

        public ReadOnlyCollection<string> DefeatNames { get { return this.m_defeatNames.AsReadOnly(); } }

        /// <summary>
        /// Copies the name (with a suffix), the popup message and all eight lists into other. The
        /// target's id is not changed, so it stays under its own key.
        /// </summary>
        public void CopyValueTo (BossText other) {
            // The "_copy" suffix makes a copied name different from the original.
            other.m_name = this.m_name + "_copy";
            other.m_popupMsg = this.m_popupMsg;
            // Each list is copied into a new List, so later edits to one entry's lists do not show
            // up in the other.
            other.m_briefingTexts = new List<string>( this.m_briefingTexts );
            other.m_briefingNames = new List<string>( this.m_briefingNames );
            other.m_victoryTexts = new List<string>( this.m_victoryTexts );
            other.m_victoryNames = new List<string>( this.m_victoryNames );
            other.m_victoryAfterChestTexts = new List<string>( this.m_victoryAfterChestTexts );
            other.m_victoryAfterChestNames = new List<string>( this.m_victoryAfterChestNames );
            other.m_defeatTexts = new List<string>( this.m_defeatTexts );
            other.m_defeatNames = new List<string>( this.m_defeatNames );
        }

        /// <summary>
        /// A null is treated as greater, so this entry orders before it. Non-null entries order by
        /// ascending id.
        /// </summary>
        public int CompareTo (BossText other) {
            if (other == null) {
                return -1;
            }

            return this.m_id.CompareTo(other.m_id);
        }

        public int CompareTo (int other) {
            return this.m_id.CompareTo(other);
        }

        /// <summary>
        /// Returns false for a negative index on a list field, or for a field name not matched
        /// below. Otherwise it stores the value and returns true.
        /// </summary>
        public bool TrySetValue (string fieldName, int fieldIndex, string value) {
            if (fieldName == BossText.FieldName_briefing) {
                // A negative index is rejected before the list is touched, so it never reaches the
                // indexer.
                if ( fieldIndex < 0 ) {
                    return false;
                }
                // Pads the list with empty strings until the index exists. For example, an empty
                // list given index 2 gets three empty entries, and then position 2 is set. Missing
                // or out-of-order keys therefore leave blank gaps instead of failing.
                while (fieldIndex >= this.m_briefingTexts.Count) {
                    this.m_briefingTexts.Add(string.Empty);
                }
                this.m_briefingTexts[fieldIndex] = value;
            } else if (fieldName == BossText.FieldName_briefingName) {
                if ( fieldIndex < 0 ) {
                    return false;
                }
                while (fieldIndex >= this.m_briefingNames.Count) {
                    this.m_briefingNames.Add(string.Empty);
                }
                this.m_briefingNames[fieldIndex] = value;
            }else if (fieldName == BossText.FieldName_victoryName) {
                if ( fieldIndex < 0 ) {
                    return false;
                }
                while (fieldIndex >= this.m_victoryNames.Count) {
                    this.m_victoryNames.Add(string.Empty);
                }
                this.m_victoryNames[fieldIndex] = value;
            }else if (fieldName == BossText.FieldName_hint) {
                // Fields that are not lists ignore fieldIndex completely.
                this.m_hint = value;
            }else if (fieldName == BossText.FieldName_name) {
                this.m_name = value;
            }else if (fieldName == BossText.FieldName_popupMsg) {
                this.m_popupMsg = value;
            }else if (fieldName == BossText.FieldName_victory) {
                if ( fieldIndex < 0 ) {
                    return false;
                }
                while (fieldIndex >= this.m_victoryTexts.Count) {
                    this.m_victoryTexts.Add(string.Empty);
                }
                this.m_victoryTexts[fieldIndex] = value;
            }else if (fieldName == BossText.FieldName_victoryAfterChest) {
                if ( fieldIndex < 0 ) {
                    return false;
                }
                while (fieldIndex >= this.m_victoryAfterChestTexts.Count) {
                    this.m_victoryAfterChestTexts.Add(string.Empty);
                }
                this.m_victoryAfterChestTexts[fieldIndex] = value;
            }else if (fieldName == BossText.FieldName_victoryAfterChestName) {
                if ( fieldIndex < 0 ) {
                    return false;
                }
                while (fieldIndex >= this.m_victoryAfterChestNames.Count) {
                    this.m_victoryAfterChestNames.Add(string.Empty);
                }
                this.m_victoryAfterChestNames[fieldIndex] = value;
            }else if (fieldName == BossText.FieldName_defeat) {
                if ( fieldIndex < 0 ) {
                    return false;
                }
                while (fieldIndex >= this.m_defeatTexts.Count) {
                    this.m_defeatTexts.Add(string.Empty);
                }
                this.m_defeatTexts[fieldIndex] = value;
            }else if (fieldName == BossText.FieldName_defeatName) {
                if ( fieldIndex < 0 ) {
                    return false;
                }
                while (fieldIndex >= this.m_defeatNames.Count) {
                    this.m_defeatNames.Add(string.Empty);
                }
                this.m_defeatNames[fieldIndex] = value;
            }else {
                // Any name not matched above leaves the entry unchanged.
                return false;
            }
            return true;
           
        }

        /// <summary>
        /// Returns List.BinarySearch's result: the match's index, or the bitwise complement of the
        /// insertion point when there is no match. For example, searching for id 5 in ids [2, 4, 9]
        /// returns ~2, which is -3. The lock is needed because every caller shares and writes to
        /// SearchHelper.
        /// </summary>
        public static int BinarySearch(int id, List<BossText> items) {
            lock (SearchHelper) {
                SearchHelper.m_id = id;
                return items.BinarySearch(SearchHelper);
            }
        }

        #region field names'

        /// <summary>
        /// These strings are the field segment of keys. Since keys are split on '_', none of them
        /// may contain an underscore.
        /// </summary>
        public const string FieldName_briefing = "briefing";
        public const string FieldName_briefingName = "briefingName";
        public const string FieldName_name = "name";
        public const string FieldName_popupMsg = "popupMsg";
        public const string FieldName_victory = "victory";
        public const string FieldName_victoryName = "victoryName";
        public const string FieldName_victoryAfterChest = "victoryAfterChest";
        public const string FieldName_victoryAfterChestName = "victoryAfterChestName";
        public const string FieldName_defeat = "defeat";
        public const string FieldName_defeatName = "defeatName";
        public const string FieldName_hint = "hint";
        public const string FieldName_hintName = "hintName";

        #endregion
    }
}
