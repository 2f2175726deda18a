/*
 * Binds the generic text storage to unit texts: one units.txt asset per language under Resources,
 * keys of the form unit_<id>_<field>_<index>, and UnitText values keyed by unit id. During Load,
 * each line's key is parsed here and the text is written into the entry for that id, which the
 * indexer creates if it is absent. The writing methods turn entries back into key/value lines or
 * CSV rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Veltelix.Common
{
    [Serializable]
    public class UnitTextStorage : TextStorageBase<int, UnitText>
    {
        /// <summary>
        /// 文本资源路径格式
        /// </summary>
        protected override string AssetPath
        {
            get { return "assets/resources/localization/{0}/units.txt"; }
        }

        /// <summary>
        /// 键的前缀
        /// </summary>
        protected override string KeyPrefix
        {
            get { return "unit"; }
        }

        /// <summary>
        /// CSV行的路径
        /// </summary>
        protected override string CsvLinePath
        {
            // Ends with a slash, so CSV keys come out as Units/unit_<id>_<field>_<index>.
            get { return "Units/"; }
        }


        /// <summary>
        /// 根据一个键创建值
        /// </summary>
        /// <param name="key">键</param>
        /// <returns>创建的值</returns>
        protected override UnitText CreateValue(int key)
        {
            return new UnitText(key);
        }

        protected override int BinarySearch(int key, List<UnitText> values)
        {
            return UnitText.BinarySearch(key, values);
        }

        /// <summary>
        /// 尝试设置值
        /// </summary>
        /// <param name="language">语言</param>
        /// <param name="key">KeyValue形式的键</param>
        /// <param name="value">KeyValue形式的值</param>
        protected override bool TrySetValue(Language language, string key, string value)
        {
            int id;
            string fieldName;
            int fieldIndex;
            if (!TryParseKey(key, out id, out fieldName, out fieldIndex))
            {
                Debug.LogError(string.Format("Parse Key '{0}' failed", key));
                return false;
            }

            // The indexer adds the unit if it is new, so any parsed id gets an entry even when its
            // field name is then rejected.
            return this[language, id].TrySetValue(fieldName, fieldIndex, value);

        }


        /// <summary>
        /// 将值写入文件
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="writeLine">写入一行的函数</param>
        protected override void WriteValueToFile(UnitText value, Action<string> writeLine)
        {
            int key = value.Key;

            // Units not present in UnitData are left out of the file.
            if (!UnitData.Exist(key))
                return;

            writeLine(GetKeyValueLine(key, UnitText.FieldName_desc, value.Desc));
            writeLine(GetKeyValueLine(key, UnitText.FieldName_name, value.Name));
        }

        /// <summary>
        /// 将值写入CSV文件
        /// </summary>
        /// <param name="key">列的键</param>
        /// <param name="write">写入函数</param>
        /// <param name="writeLineEnd">写入行尾函数</param>
        /// <param name="sourceLanguage">源语言</param>
        /// <param name="translations">所有翻译的语言代码</param>
        protected override void WriteValueToCsvFile(int key, Action<string> write, Action writeLineEnd, Language sourceLanguage, Language[] translations)
        {
            // Writes two rows, desc then name, each holding the key, the source text, one cell per
            // translation, then the description cell, which is empty; every lookup goes through
            // the indexer, so keys missing in a language are created there.
            var value = this[sourceLanguage, key];
            var descriptionString = GetDescriptionString(key);

            write(GetKeyForCsvFile(key, UnitText.FieldName_desc));
            write(value.Desc);
            foreach (var t in translations)
                write(this[t, key].Desc);
            write(descriptionString);
            writeLineEnd();

            write(GetKeyForCsvFile(key, UnitText.FieldName_name));
            write(value.Name);
            foreach (var t in translations)
                write(this[t, key].Name);
            write(descriptionString);
            writeLineEnd();
        }

        string GetDescriptionString(int key)
        {
            return string.Empty;
        }

        /// <summary>
        /// 尝试解析键
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="id">ID</param>
        /// <param name="fieldName">字段名</param>
        /// <param name="fieldIndex">Field下标</param>
        /// <returns>是否解析成功</returns>
        bool TryParseKey(string key, out int id, out string fieldName, out int fieldIndex)
        {
            id = -1;
            fieldName = string.Empty;
            fieldIndex = 0;

            if (string.IsNullOrEmpty(key))
                return false;

            // Splitting on underscores must give exactly four parts, so a field name that contains
            // an underscore fails; unit_12_name_0 yields id 12, field name and index 0.
            var splits = key.Split('_');
            if (splits.Length != 4)
            {
                Debug.LogError("Unexpected key format: " + key);
                return false;
            }

            // A wrong prefix fails without a log of its own; TrySetValue then logs the parse
            // failure, and Load logs the rejected line as well.
            if (splits[0] != KeyPrefix)
                return false;

            if (!int.TryParse(splits[1], out id))
                return false;
            fieldName = splits[2];
            if (!int.TryParse(splits[3], out fieldIndex))
                return false;

            return true;
        }
    }

}
