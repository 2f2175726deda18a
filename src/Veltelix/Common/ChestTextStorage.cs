/*
 * Stores chest texts for each language, keyed by integer id, and converts them between
 * localization text lines and translation CSV rows. Loading parses each key and routes the value
 * to that chest's ChestText. Text-file export writes desc and name lines for chests that exist.
 * CSV export writes a single name row per chest.
 */
namespace Veltelix.Common {
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    public class ChestTextStorage : TextStorageBase<int, ChestText> {
        public ChestTextStorage () : base() { }

        protected override string AssetPath {
            get { return "assets/resources/localization/{0}/chests.txt"; }
        }

        protected override string KeyPrefix {
            // Incoming keys must start with this segment; otherwise TryParseKey rejects them.
            get { return "chest"; }
        }

        protected override string CsvLinePath {
            get { return "Chests/"; }
        }

        protected override ChestText CreateValue (int key) {
            return new ChestText(key);
        }

        protected override int BinarySearch (int key, List<ChestText> values) {
            return ChestText.BinarySearch(key, values);
        }

        protected override bool TrySetValue (Language language, string key, string value) {
            int id = -1;
            string fieldName = string.Empty;
            int fieldIndex = 0;
            if (!this.TryParseKey(key, out id, out fieldName, out fieldIndex)) {
                Debug.LogError(string.Format("Parse Key '{0}' failed", key));
                return false;
            }

            // For example, "chest_2_desc_0" sets chest 2's description for the given language.
            return this[language, id].TrySetValue(fieldName, fieldIndex, value);
        }

        /// <summary>
        /// Chests without ChestData are skipped. The desc and name lines are written for each chest.
        /// </summary>
        protected override void WriteValueToFile(ChestText value, Action<string> writeLine) {
            int key = value.Key;
            if (!ChestData.Exist(key)) {
                return;
            }


            writeLine(this.GetKeyValueLine(key, ChestText.FieldName_desc, value.Desc));
            writeLine(this.GetKeyValueLine(key, ChestText.FieldName_name, value.Name));
        }

        /// <summary>
        /// Writes one CSV row, for the name only: key, source name, one cell per translation,
        /// description, then line end. The description field gets no CSV row.
        /// </summary>
        protected override void WriteValueToCsvFile (int key, Action<string> write, Action writeLineEnd, Language sourceLanguage, Language[] translations) {
            ChestText sourceValue = this[sourceLanguage, key];

            string description = this.GetDescriptionString(key);

            write(this.GetKeyForCsvFile(key, ChestText.FieldName_name));
            write(sourceValue.Name);
            foreach (var lan in translations) {
                write(this[lan,key].Name);
            }
            write(description);
            writeLineEnd();

        }

        /// <summary>
        /// Always empty for chests, so the description column is blank.
        /// </summary>
        private string GetDescriptionString (int key) {
            return string.Empty;
        }

        private bool TryParseKey (string key, out int id, out string fieldName, out int fieldIndex) {
            id = -1;
            fieldName = string.Empty;
            fieldIndex = 0;
            if (string.IsNullOrEmpty(key)) {
                return false;
            }

            // A valid key has exactly four underscore-separated parts: prefix, id, field and
            // index.
            var fieldNames = key.Split('_');
            if (fieldNames.Length != 4) {
                Debug.LogError("Unexpected key format: " + key);
                return false;
            }

            if ( fieldNames[0] != this.KeyPrefix ) {
                return false;
            }

            if ( !int.TryParse(fieldNames[1], out id) ) {
                return false;
            }

            fieldName = fieldNames[2];

            if ( !int.TryParse(fieldNames[3], out fieldIndex) ) {
                return false;
            }

            return true;
        }
    }
}
