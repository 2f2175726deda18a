/*
 * Stores building names for each language, keyed by integer id, and converts them to and from
 * localization text lines and translation CSV rows. Loading parses each key into id, field name
 * and index, then routes the value to that building's BuildingText. Each export writes one name
 * line or row per building. The text file only includes ids that BuildingData reports as existing.
 */
namespace Veltelix.Common {
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    public class BuildingTextStorage : TextStorageBase<int, BuildingText> {
        public BuildingTextStorage () : base() { }

        protected override string AssetPath {
            get { return "assets/resources/localization/{0}/buildings.txt"; }
        }

        protected override string KeyPrefix {
            // Incoming keys must start with this segment; otherwise TryParseKey rejects them.
            get { return "building"; }
        }

        protected override string CsvLinePath {
            get { return "Buildings/"; }
        }

        protected override BuildingText CreateValue (int key) {
            return new BuildingText(key);
        }

        protected override int BinarySearch (int key, List<BuildingText> values) {
            return BuildingText.BinarySearch(key, values);
        }

        protected override bool TrySetValue (Language language, string key, string value) {
            int id = -1;
            string fieldName = string.Empty;
            int fieldIndex = 0;
            if (!this.TryParseKey(key, out id, out fieldName, out fieldIndex)) {
                Debug.LogError(string.Format("Parse Key '{0}' failed", key));
                return false;
            }

            // For example, "building_4_name_0" sets building 4's name for the given language. Any
            // other field name makes this return false.
            return this[language, id].TrySetValue(fieldName, fieldIndex, value);
        }

        protected override void WriteValueToFile(BuildingText value, Action<string> writeLine) {
            int key = value.Key;
            // Buildings without BuildingData are left out of the text file.
            if (!BuildingData.Exist(key)) {
                return;
            }


            writeLine(this.GetKeyValueLine(key, BuildingText.FieldName_name, value.Name));
        }

        /// <summary>
        /// Writes one CSV row: key, source name, one cell per translation in array order,
        /// description, then line end.
        /// </summary>
        protected override void WriteValueToCsvFile (int key, Action<string> write, Action writeLineEnd, Language sourceLanguage, Language[] translations) {
            BuildingText sourceValue = this[sourceLanguage, key];

            string description = this.GetDescriptionString(key);

            write(this.GetKeyForCsvFile(key, BuildingText.FieldName_name));
            write(sourceValue.Name);
            foreach (var lan in translations) {
                write(this[lan,key].Name);
            }
            write(description);
            writeLineEnd();

        }

        /// <summary>
        /// Always empty for buildings, so the description column is blank.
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

            // The index is required even though buildings only have one scalar field.
            if ( !int.TryParse(fieldNames[3], out fieldIndex) ) {
                return false;
            }

            return true;
        }
    }
}
