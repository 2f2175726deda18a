/*
 * Holds localized text for one common text asset, keyed by string. Create sets the asset path, the
 * file name and the CSV line path that is put in front of every exported key. The overrides then
 * store each key's value in a CommonText and export one CSV row per key.
 */
namespace Veltelix.Common
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	[Serializable]
	public class CommonTextStorage : TextStorageBase<string, CommonText>
	{
		/// <summary>
		/// These fields are serialized by Unity, so the values set in Create are kept with the
		/// object. AssetPath and CsvLinePath return them.
		/// </summary>
		[SerializeField]
		private string m_assetPath = string.Empty;

		[SerializeField]
		private string m_csvLinePath = string.Empty;

		/*--------------------------------------------------------------
										PROPERTIES
		--------------------------------------------------------------*/
		[SerializeField]
		private string m_fileName = string.Empty;

		public CommonTextStorage() : base()
		{
		}

		protected override string AssetPath { get { return m_assetPath; } }

		protected override string KeyPrefix { get { return string.Empty; } }

		protected override string CsvLinePath { get { return m_csvLinePath; } }

		public string FileName { get { return m_fileName;} }

		/*--------------------------------------------------------------
									STATIC FUNCTIONS
		--------------------------------------------------------------*/
		public static CommonTextStorage Create(string assetPath, string filePath)
		{
			CommonTextStorage instance = new CommonTextStorage();

			instance.m_assetPath = assetPath;
			instance.m_csvLinePath = "Common/";
			
			// The file name is the text after the last '/', with its extension kept. For example,
			// "loc/en/Menu.txt" stores "Menu.txt" in m_fileName, and a path with no '/' is stored
			// whole.
			var fileName = assetPath;
			var index = assetPath.LastIndexOf('/');
			if (index != -1)
			{
				fileName = assetPath.Remove(0, index + 1);
			}

			instance.m_fileName = fileName;
			
			if(fileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) == true)
			{
				fileName = fileName.Remove(fileName.Length - ".txt".Length);
			}
			
			// Only a trailing ".txt", in any letter case, is removed from filePath. So
			// "UI/Menu.TXT" gives the CSV line path "Common/UI/Menu/".
			if(filePath.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) == true)
			{
				filePath = filePath.Remove(filePath.Length - ".txt".Length);
			}
			
			instance.m_csvLinePath = string.Format("Common/{0}/", filePath);

			return instance;
		}
		
		/*--------------------------------------------------------------
									PRIVATE FUNCTIONS
		--------------------------------------------------------------*/
		protected override CommonText CreateValue(string key)
		{
			return new CommonText(key);
		}
		
		protected override int BinarySearch(string key, List<CommonText> values)
		{
			return CommonText.BinarySearch(key, values);
		}
		
		protected override bool TrySetValue(Language language, string key, string value)
		{
			// A null or empty key is rejected before the indexer is reached, and a null value is
			// stored as an empty string. For any non-empty key the method returns true, whatever
			// the inner TrySetValue returns.
			if(string.IsNullOrEmpty(key) == true)
			{
				return false;
			}
			
			if (value == null)
			{
				value = string.Empty;
			}

			this[language, key].TrySetValue(string.Empty, 0, value);
			return true;
		}
		
		protected override void WriteValueToFile(CommonText value, Action<string> writeLine)
		{
		}
		
		protected override void WriteValueToCsvFile(string key, Action<string> write, Action writeLineEnd, Language sourceLanguage, Language[] translations)
		{
			// Writes one row: CsvLinePath joined with the key, the source-language value, one cell
			// per translation in array order, and then the description, which GetDescriptionString
			// returns as empty here.
			var source = this[sourceLanguage, key];
			var description = this.GetDescriptionString(key);
			write(CsvLinePath + source.Key);
			write(source.Value);
			
			foreach (var language in translations)
			{
				write(this[language, key].Value);
			}
			
			write(description);
			
			writeLineEnd();
		}
		
		private string GetDescriptionString(string key)
		{
			return string.Empty;
		}
	}
}
