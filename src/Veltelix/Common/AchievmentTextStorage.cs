/*
 * Stores achievement texts for each language, keyed by integer id, and converts them to and from
 * localization text lines and translation CSV rows. On load, each incoming key is split by
 * TryParseKey into id, field and index, and the value goes to that id's AchievmentText for the
 * given language. On export, each entry writes description, name and wowMsg lines, one per field.
 * Text-file export only includes ids that AchievementData reports as existing. The base class
 * provides the language-and-id indexer and the line and CSV key helpers; the overrides here give
 * it the asset path, key prefix, CSV folder, entry factory and search.
 */
namespace Veltelix.Common {
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    public class AchievmentTextStorage : TextStorageBase<int, AchievmentText> {
        public AchievmentTextStorage () : base() { }

        protected override string AssetPath {
            // The {0} is a composite-format placeholder; it is not filled in here.
            get { return "assets/resources/localization/{0}/achievments.txt"; }
        }

        protected override string KeyPrefix {
            // Every incoming key's first underscore-separated segment must equal this exactly, or
            // TryParseKey rejects the key.
            get { return "achievment"; }
        }

        protected override string CsvLinePath {
            get { return "Achievments/"; }
        }

        protected override AchievmentText CreateValue (int key) {
            // The new entry keeps the requested id, and all its text fields start empty.
            return new AchievmentText(key);
        }

        protected override int BinarySearch (int key, List<AchievmentText> values) {
            // Delegates to the entry type's search, which only gives correct results on a list
            // sorted by ascending id.
            return AchievmentText.BinarySearch(key, values);
        }

        protected override bool TrySetValue (Language language, string key, string value) {
            int id = -1;
            string fieldName = string.Empty;
            int fieldIndex = 0;
            // A key that fails to parse is logged and dropped. No entry is looked up until the id,
            // field name and index are all known.
            if (!this.TryParseKey(key, out id, out fieldName, out fieldIndex)) {
                Debug.LogError(string.Format("Parse Key '{0}' failed", key));
                return false;
            }

            // For example, "achievment_7_name_0" gives id 7, field "name" and index 0. The call's
            // result is the method's result, so an unknown field name returns false.
            return this[language, id].TrySetValue(fieldName, fieldIndex, value);
        }

        protected override void WriteValueToFile(AchievmentText value, Action<string> writeLine) {
            int key = value.Key;
            // Text entries whose id has no AchievementData are left out of the text file entirely.
            if (!AchievementData.Exist(key)) {
                return;
            }


            // Each entry gives three lines in a fixed order: description, name, then wowMsg.
            writeLine(this.GetKeyValueLine(key, AchievmentText.FieldName_description, value.Description));


            writeLine(this.GetKeyValueLine(key, AchievmentText.FieldName_name, value.Name));


            // The literal "wowMsg" becomes the field segment of the written key. When the line is
            // read back, that segment is what reaches the entry's TrySetValue.
            writeLine(this.GetKeyValueLine(key, "wowMsg", value.WowMessage));

        }

        protected override void WriteValueToCsvFile (int key, Action<string> write, Action writeLineEnd, Language sourceLanguage, Language[] translations) {
            // Each CSV row is: key, source-language text, one cell per translation in array order,
            // a description cell, then the line end.
            AchievmentText sourceValue = this[sourceLanguage, key];

            // Always empty for achievements, so the last column of every achievement row is blank.
            string description = this.GetDescriptionString(key);

            write(this.GetKeyForCsvFile(key, AchievmentText.FieldName_description));
            write(sourceValue.Description);
            foreach (var lan in translations) {
                write(this[lan,key].Description);
            }
            write(description);
            writeLineEnd();


            write(this.GetKeyForCsvFile(key, AchievmentText.FieldName_name));
            write(sourceValue.Name);
            foreach (var lan in translations) {
                write(this[lan,key].Name);
            }
            write(description);
            writeLineEnd();


            write(this.GetKeyForCsvFile(key, "wowMsg"));
            write(sourceValue.WowMessage);
            foreach (var lan in translations) {
                write(this[lan,key].WowMessage);
            }
            write(description);
            writeLineEnd();

        }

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

            // A valid key has exactly four parts, prefix_id_field_index. Because of this, a field
            // name that contains an underscore could never be parsed.
            var fieldNames = key.Split('_');
            if (fieldNames.Length != 4) {
                Debug.LogError("Unexpected key format: " + key);
                return false;
            }

            // A wrong prefix is not logged here; the caller logs the whole key as failed.
            if ( fieldNames[0] != this.KeyPrefix ) {
                return false;
            }

            if ( !int.TryParse(fieldNames[1], out id) ) {
                return false;
            }

            fieldName = fieldNames[2];

            // Even fields that are not lists need a numeric last segment, or the key is rejected.
            if ( !int.TryParse(fieldNames[3], out fieldIndex) ) {
                return false;
            }

            return true;
        }
    }
}
