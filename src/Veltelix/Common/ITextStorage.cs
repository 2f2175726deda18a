/*
 * Describes a text store with a current Language, per-language load, unload and save, and CSV
 * export.
 */
namespace Veltelix.Common
{
    public interface ITextStorage
    {
        Language Language { get; set; }

        bool Load(Language language);
        bool LoadAll();
        void Unload(Language language);

        void Save(Language language);
        void SaveAll();

        /// <summary>
        /// Writes one source language, the given translation languages and the extra custom strings
        /// through the CsvWriter.
        /// </summary>
        void ExportToCsv(
            CsvWriter writer,
            Language sourceLanguage,
            Language[] translations,
            string[] customStrings);

        void Dispose();
    }
}
