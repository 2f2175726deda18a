/*
 * Stores dialog text per language, keyed by integer id, and converts it to and from flat key/value
 * lines and CSV rows. A DialogText holds one dialog's name plus indexed lists of character names
 * and texts. The storage parses incoming keys such as "dialog_12_text_3" into id, field and index,
 * then passes the value to that entry's TrySetValue. On export, each existing dialog is written
 * field by field, and the CSV writer emits one row per field and index.
 */
namespace Veltelix.Common
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	[Serializable]
	public class DialogText : IComparable<int>, ITextData<int, DialogText>, IComparable<DialogText>
	{
		/// <summary>
		/// These field names form the third segment of a key. They cannot contain '_', because
		/// TryParseKey splits keys on it.
		/// </summary>
		public const string FieldName_charName = "charName";
		public const string FieldName_name = "name";
		public const string FieldName_text = "text";
		
		[SerializeField]
		private int m_id = -1;
		
		[SerializeField]
		private string m_name = string.Empty;
		
		[SerializeField]
		private List<string> m_charNames = new List<string>();
		
		[SerializeField]
		private List<string> m_texts = new List<string>();

		public DialogText(int id)
		{
			m_id = id;
		}

		/// <summary>
		/// This is a shared probe object for BinarySearch. Its id is overwritten on every search,
		/// which is why each search locks on it.
		/// </summary>
		private static DialogText SearchHelper = new DialogText(0);

		public int Key { get { return m_id; } }
		
		public string Name { get { return m_name; } }
		
		public System.Collections.ObjectModel.ReadOnlyCollection<string> CharNames { get { return m_charNames.AsReadOnly(); } }
		
		public System.Collections.ObjectModel.ReadOnlyCollection<string> Texts { get { return m_texts.AsReadOnly(); } }
		
		/// <summary>
		/// Copies the name, with "_copy" appended, and both lists into other. The lists are new
		/// List instances, so later edits to one do not change the other; other keeps its own id.
		/// </summary>
		public void CopyValueTo(DialogText other)
		{
			other.m_name = this.m_name + "_copy";
			other.m_texts = new List<string>(this.m_texts);
			other.m_charNames = new List<string>(this.m_charNames);
		}
		
		public int CompareTo(DialogText other)
		{
			// A null other compares as -1, so this instance sorts before null.
			if(other == null)
			{
				return -1;
			}
			
			return m_id.CompareTo(other.m_id);
		}
		
		public int CompareTo(int other)
		{
			return m_id.CompareTo(other);
		}
		
		public bool TrySetValue(string fieldName, int fieldIndex, string value)
		{
			if(fieldName == FieldName_charName)
			{
				if(fieldIndex < 0)
				{
					return false;
				}

				// Pads the list with empty strings until the index exists. For example, with 1
				// character name and fieldIndex 3, three empty strings are added (count 4) and
				// then index 3 is set.
				while(fieldIndex >= m_charNames.Count)
				{
					m_charNames.Add(string.Empty);
				}

				m_charNames[fieldIndex] = value;
			}
			else if(fieldName == FieldName_name)
			{
				m_name = value;
			}
			else if(fieldName == FieldName_text)
			{
				if(fieldIndex < 0)
				{
					return false;
				}

				while(fieldIndex >= m_texts.Count)
				{
					m_texts.Add(string.Empty);
				}

				m_texts[fieldIndex] = value;
			}
			else
			{
				return false;
			}
			
			return true;
		}
		
		public static int BinarySearch(int id, List<DialogText> items)
		{
			// The list must be sorted by id for List.BinarySearch. The result is the matching
			// index, or the bitwise complement of the insertion point when the id is not in the
			// list.
			lock(SearchHelper)
			{
				SearchHelper.m_id = id;
				return items.BinarySearch(SearchHelper);
			}
		}
	}
}
namespace Veltelix.Common
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	[Serializable]
	public class DialogTextStorage : TextStorageBase<int, DialogText>
	{

		public DialogTextStorage() : base()
		{
		}
		
		protected override string AssetPath { get { return "assets/resources/localization/{0}/dialogs.txt"; } }
		
		protected override string KeyPrefix { get { return "dialog"; } }

		protected override string CsvLinePath { get { return "Dialogs/"; } }

		/*--------------------------------------------------------------
									PRIVATE FUNCTIONS
		--------------------------------------------------------------*/
		protected override DialogText CreateValue(int key)
		{
			return new DialogText(key);
		}
		
		protected override int BinarySearch(int key, List<DialogText> values)
		{
			return DialogText.BinarySearch(key, values);
		}
		
		protected override bool TrySetValue(Language language, string key, string _value)
		{
			var id = -1;
			var fieldName = string.Empty;
			var fieldIndex = 0;

			// A parse failure is logged with the full key, and no entry is touched.
			if(TryParseKey(key, out id, out fieldName, out fieldIndex) == false)
			{
				Debug.LogError(string.Format("Parse Key '{0}' failed", key));
				return false;
			}

			return this[language, id].TrySetValue(fieldName, fieldIndex, _value);
		}

		protected override void WriteValueToFile(DialogText _value, Action<String> writeLine)
		{
			var key = _value.Key;
			// Dialogs whose id DialogData.Exist rejects write no lines at all.
			if (!DialogData.Exist(key))
			{
				return;
			}

			for (int i=0; i<_value.CharNames.Count; ++i)
			{
				writeLine(GetKeyValueLine(key, DialogText.FieldName_charName, i, _value.CharNames[i]));
			}

			writeLine(GetKeyValueLine(key, DialogText.FieldName_name, _value.Name));

			for (int i = 0; i < _value.Texts.Count; ++i)
			{
				writeLine(GetKeyValueLine(key, DialogText.FieldName_text, i, _value.Texts[i]));
			}
		}
		
		protected override void WriteValueToCsvFile(int key, Action<String> write, Action writeLineEnd, Language sourceLanguage, Language[] translations)
		{
			var source = this[sourceLanguage, key];
			var description = this.GetDescriptionString(key);

			// The source language decides how many rows each list field gets. A translation with
			// fewer items gets an empty cell, and items beyond the source count are not exported.
			for (var i=0; i<source.CharNames.Count; ++i)
			{
				write(this.GetKeyForCsvFile(key, DialogText.FieldName_charName, i));
				write(source.CharNames[i]);

				foreach (var language in translations)
				{
					var chartNames = this[language, key].CharNames;
					if (i < chartNames.Count)
					{
						write(chartNames[i]);
					}
					else
					{
						write(string.Empty);
					}
				}

				write(description);
				writeLineEnd();
			}
				// The name is a single row, built with the key helper overload that takes no
				// index.
				write(this.GetKeyForCsvFile(key, DialogText.FieldName_name));
				write(source.Name);

			foreach (var language in translations)
			{
				write(this[language, key].Name);
			}
			
			write(description);
			writeLineEnd();

			for (var i=0; i<source.Texts.Count; ++i)
			{
				write(this.GetKeyForCsvFile(key, DialogText.FieldName_text, i));
				write(source.Texts[i]);

				foreach (var language in translations)
				{
					var texts = this[language, key].Texts;

					if (i < texts.Count)
					{
						write(texts[i]);
					}
					else
					{
						write(string.Empty);
					}
				}

				write(description);
				writeLineEnd();
			}
		}

		private string GetDescriptionString(int key)
		{
			return string.Empty;
		}

		private bool TryParseKey( string key, out int id, out string fieldName, out int fieldIndex )
		{
			// The outputs are reset first, so a false return leaves id -1, an empty field name and
			// index 0.
			id = -1;
			fieldName = string.Empty;
			fieldIndex = 0;
			
			if( string.IsNullOrEmpty(key) == true )
			{
				return false;
			}
			
			var lineStrings = key.Split('_');
			
			// A key must have exactly four '_' segments, so single-value fields still need an
			// index, as in "dialog_12_name_0". Only this case is logged here; the other failures
			// return false silently.
			if( lineStrings.Length != 4 )
			{
				Debug.LogError( "Unexpected key format: " + key );
				return false;
			}
			
			if(lineStrings[0] != this.KeyPrefix)
			{
				return false;
			}
			
			if(int.TryParse(lineStrings[1], out id) == false)
			{
				return false;
			}
			
			fieldName = lineStrings[2];
			
			if( int.TryParse( lineStrings[3], out fieldIndex ) == false )
			{
				return false;
			}
			
			return true;
		}
	}
}
