/*
 * Stores boss texts for each language, keyed by integer boss id, and moves them between
 * localization text lines and translation CSV rows. Loading parses each key into id, field name
 * and index, then hands the value to that boss's BossText for the given language. The text-file
 * export writes one line per scalar field and one line per list item, and skips ids that BossData
 * does not know. The CSV export writes one row per field and list item of the source language,
 * adds a column for each translation, and ends each row with a mission reference found by
 * searching the GameMission storage.
 */
namespace Veltelix.Common {
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    public class BossTextStorage : TextStorageBase<int, BossText> {
        public BossTextStorage () : base() { }

        protected override string AssetPath {
            // The {0} is a composite-format placeholder; it is not filled in here.
            get { return "assets/resources/localization/{0}/bosses.txt"; }
        }

        protected override string KeyPrefix {
            // Incoming keys must start with this segment; otherwise TryParseKey rejects them.
            get { return "boss"; }
        }

        protected override string CsvLinePath {
            get { return "Bosses/"; }
        }

        protected override BossText CreateValue (int key) {
            return new BossText(key);
        }

        /// <summary>
        /// Delegates to BossText's search, which needs the list sorted by ascending id.
        /// </summary>
        protected override int BinarySearch (int key, List<BossText> values) {
            return BossText.BinarySearch(key, values);
        }

        protected override bool TrySetValue (Language language, string key, string value) {
            int id = -1;
            string fieldName = string.Empty;
            int fieldIndex = 0;
            // A key that cannot be split into prefix, id, field and index is logged and not
            // applied.
            if (!this.TryParseKey(key, out id, out fieldName, out fieldIndex)) {
                Debug.LogError(string.Format("Parse Key '{0}' failed", key));
                return false;
            }

            // For example, "boss_3_victory_2" stores the value at position 2 of boss 3's victory
            // list for the given language, growing the list if needed.
            return this[language, id].TrySetValue(fieldName, fieldIndex, value);
        }

        protected override void WriteValueToFile(BossText value, Action<string> writeLine) {
            int key = value.Key;
            // Boss texts without a BossData entry are left out of the text file.
            if (!BossData.Exist(key)) {
                return;
            }


            // Each list item is written with its position as the key's index, so reading the file
            // back rebuilds the list in the same order.
            for (int index = 0; index < value.BriefingTexts.Count; index++) {
                
                writeLine(this.GetKeyValueLine(key, BossText.FieldName_briefing, index, value.BriefingTexts[index]));
            }


            for (int index = 0; index < value.BriefingNames.Count; index++) {
                
                writeLine(this.GetKeyValueLine(key, BossText.FieldName_briefingName, index, value.BriefingNames[index]));
            }


            // Single-value fields are written with no index argument, unlike the list fields
            // around them.
            writeLine(this.GetKeyValueLine(key, BossText.FieldName_hint, value.Hint));


            writeLine(this.GetKeyValueLine(key, BossText.FieldName_name, value.Name));


            // The write order here differs from the CSV order. Each key carries its own field and
            // index, so line order does not affect loading.
            for (int index = 0; index < value.VictoryAfterChestNames.Count; index++) {
                
                writeLine(this.GetKeyValueLine(key, BossText.FieldName_victoryAfterChestName, index, value.VictoryAfterChestNames[index]));
            }


            for (int index = 0; index < value.VictoryAfterChestTexts.Count; index++) {
                
                writeLine(this.GetKeyValueLine(key, BossText.FieldName_victoryAfterChest, index, value.VictoryAfterChestTexts[index]));
            }


            for (int index = 0; index < value.VictoryNames.Count; index++) {
                
                writeLine(this.GetKeyValueLine(key, BossText.FieldName_victoryName, index, value.VictoryNames[index]));
            }


            for (int index = 0; index < value.VictoryTexts.Count; index++) {
                
                writeLine(this.GetKeyValueLine(key, BossText.FieldName_victory, index, value.VictoryTexts[index]));
            }


            for (int index = 0; index < value.DefeatNames.Count; index++) {
                
                writeLine(this.GetKeyValueLine(key, BossText.FieldName_defeatName, index, value.DefeatNames[index]));
            }


            for (int index = 0; index < value.DefeatTexts.Count; index++) {
                
                writeLine(this.GetKeyValueLine(key, BossText.FieldName_defeat, index, value.DefeatTexts[index]));
            }

        }

        protected override void WriteValueToCsvFile (int key, Action<string> write, Action writeLineEnd, Language sourceLanguage, Language[] translations) {
            // The source language's lists decide how many rows each list field gets.
            BossText sourceValue = this[sourceLanguage, key];

            // This is looked up once per boss and repeated in the last cell of every row for that
            // boss.
            string description = this.GetDescriptionString(key);

            // One row per source briefing item. Each translation cell takes the same position from
            // that language's list.
            for (int index = 0; index < sourceValue.BriefingTexts.Count; index++) {
                write(this.GetKeyForCsvFile(key, BossText.FieldName_briefing, index));
                write(sourceValue.BriefingTexts[index]);
                foreach (var lan in translations) {
                    var values = this[lan,key].BriefingTexts;
                    // If a translation has fewer items than the source, it gets an empty cell
                    // here, which keeps every row's columns aligned. Items a translation has
                    // beyond the source count get no row.
                    if ( index < values.Count ) {
                        write(values[index]);
                    } else {
                        write(string.Empty);
                    }
                }
                write(description);
                writeLineEnd();
            }


            for (int index = 0; index < sourceValue.BriefingNames.Count; index++) {
                write(this.GetKeyForCsvFile(key, BossText.FieldName_briefingName, index));
                write(sourceValue.BriefingNames[index]);
                foreach (var lan in translations) {
                    var values = this[lan,key].BriefingNames;
                    if ( index < values.Count ) {
                        write(values[index]);
                    } else {
                        write(string.Empty);
                    }
                }
                write(description);
                writeLineEnd();
            }


            // Hint and name are one row each, with one cell per translation.
            write(this.GetKeyForCsvFile(key, BossText.FieldName_hint));
            write(sourceValue.Hint);
            foreach (var lan in translations) {
                write(this[lan,key].Hint);
            }
            write(description);
            writeLineEnd();


            write(this.GetKeyForCsvFile(key, BossText.FieldName_name));
            write(sourceValue.Name);
            foreach (var lan in translations) {
                write(this[lan,key].Name);
            }
            write(description);
            writeLineEnd();


            for (int index = 0; index < sourceValue.VictoryTexts.Count; index++) {
                write(this.GetKeyForCsvFile(key, BossText.FieldName_victory, index));
                write(sourceValue.VictoryTexts[index]);
                foreach (var lan in translations) {
                    var values = this[lan,key].VictoryTexts;
                    if ( index < values.Count ) {
                        write(values[index]);
                    } else {
                        write(string.Empty);
                    }
                }
                write(description);
                writeLineEnd();
            }


            for (int index = 0; index < sourceValue.VictoryNames.Count; index++) {
                write(this.GetKeyForCsvFile(key, BossText.FieldName_victoryName, index));
                write(sourceValue.VictoryNames[index]);
                foreach (var lan in translations) {
                    var values = this[lan,key].VictoryNames;
                    if ( index < values.Count ) {
                        write(values[index]);
                    } else {
                        write(string.Empty);
                    }
                }
                write(description);
                writeLineEnd();
            }


            for (int index = 0; index < sourceValue.VictoryAfterChestTexts.Count; index++) {
                write(this.GetKeyForCsvFile(key, BossText.FieldName_victoryAfterChest, index));
                write(sourceValue.VictoryAfterChestTexts[index]);
                foreach (var lan in translations) {
                    var values = this[lan,key].VictoryAfterChestTexts;
                    if ( index < values.Count ) {
                        write(values[index]);
                    } else {
                        write(string.Empty);
                    }
                }
                write(description);
                writeLineEnd();
            }


            for (int index = 0; index < sourceValue.VictoryAfterChestNames.Count; index++) {
                write(this.GetKeyForCsvFile(key, BossText.FieldName_victoryAfterChestName, index));
                write(sourceValue.VictoryAfterChestNames[index]);
                foreach (var lan in translations) {
                    var values = this[lan,key].VictoryAfterChestNames;
                    if ( index < values.Count ) {
                        write(values[index]);
                    } else {
                        write(string.Empty);
                    }
                }
                write(description);
                writeLineEnd();
            }


            for (int index = 0; index < sourceValue.DefeatTexts.Count; index++) {
                write(this.GetKeyForCsvFile(key, BossText.FieldName_defeat, index));
                write(sourceValue.DefeatTexts[index]);
                foreach (var lan in translations) {
                    var values = this[lan,key].DefeatTexts;
                    if ( index < values.Count ) {
                        write(values[index]);
                    } else {
                        write(string.Empty);
                    }
                }
                write(description);
                writeLineEnd();
            }


            for (int index = 0; index < sourceValue.DefeatNames.Count; index++) {
                write(this.GetKeyForCsvFile(key, BossText.FieldName_defeatName, index));
                write(sourceValue.DefeatNames[index]);
                foreach (var lan in translations) {
                    var values = this[lan,key].DefeatNames;
                    if ( index < values.Count ) {
                        write(values[index]);
                    } else {
                        write(string.Empty);
                    }
                }
                write(description);
                writeLineEnd();
            }
        }

        /// <summary>
        /// Finds the first GameMission whose bossId matches and shows its indices counted from one,
        /// padded to two digits. For example, episodeIndex 0 and mainMissionIndex 4 give "episode
        /// 01. mission 05". If no mission matches, the result is empty.
        /// </summary>
        private string GetDescriptionString (int key) {
            foreach ( var gameMission in StorageBase<GameMission>.Instance.Items ) {
                if ( gameMission.bossId == key ) {
                    return string.Format("episode {0:D2}. mission {1:D2}", (gameMission.episodeIndex + 1), (gameMission.mainMissionIndex + 1));
                }
            }

            return string.Empty;
        }

        private bool TryParseKey (string key, out int id, out string fieldName, out int fieldIndex) {
            id = -1;
            fieldName = string.Empty;
            fieldIndex = 0;
            if (string.IsNullOrEmpty(key)) {
                return false;
            }

            // A valid key splits into exactly four parts, such as "boss_3_victory_2".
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

            // The field name is not checked here; BossText.TrySetValue returns false for names it
            // does not handle.
            fieldName = fieldNames[2];

            // Single-value fields still need a numeric index segment, for example "boss_3_name_0".
            if ( !int.TryParse(fieldNames[3], out fieldIndex) ) {
                return false;
            }

            return true;
        }
    }
}
