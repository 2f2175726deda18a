/*
 * Stores game episode text per language, keyed by integer id. Each GameEpisodeText holds a name
 * plus indexed story text and story name lists, filled from keys of the form
 * "gameEpisode_<id>_<field>_<index>". The storage parses each key and updates the matching entry.
 * It writes flat key/value lines for episodes that GameEpisode.Exist accepts, and exports CSV rows
 * tagged with the episode's position in GameEpisodeStorage.
 */
namespace Veltelix.Common
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	[Serializable]
	public class GameEpisodeText : IComparable<int>, ITextData<int, GameEpisodeText>, IComparable<GameEpisodeText>
	{
		public const string FieldName_name = "name";
		public const string FieldName_storyText = "story";
		public const string FieldName_storyName = "storyName";
		
		[SerializeField]
		private int m_id = -1;
		
		[SerializeField]
		private string m_name = string.Empty;

		[SerializeField]
		private List<string> m_storyTexts = new List<string>();

		[SerializeField]
		private List<string> m_storyNames = new List<string>();

		public GameEpisodeText(int id)
		{
			m_id = id;
		}

		/// <summary>
		/// This single probe instance is reused by every search. Its id is changed under a lock on
		/// itself before each List.BinarySearch call.
		/// </summary>
		private static GameEpisodeText SearchHelper = new GameEpisodeText(0);

		public int Key { get { return m_id; } }
		
		/// <summary>
		/// Unlike the list fields, the name can also be set directly through this setter.
		/// </summary>
		public string Name { get { return m_name; } set { m_name = value; } }

		public System.Collections.ObjectModel.ReadOnlyCollection<string> StoryTexts { get { return m_storyTexts.AsReadOnly(); } }

		public System.Collections.ObjectModel.ReadOnlyCollection<string> StoryNames { get { return m_storyNames.AsReadOnly(); } }

		/// <summary>
		/// The copy gets the name with "_copy" appended and fresh copies of both lists. The id of
		/// other is left unchanged.
		/// </summary>
		public void CopyValueTo(GameEpisodeText other)
		{
			other.m_name = this.m_name + "_copy";
			other.m_storyTexts = new List<string>(this.m_storyTexts);
			other.m_storyNames = new List<string>(this.m_storyNames);
		}
		
		public int CompareTo(GameEpisodeText other)
		{
			// A null other compares as -1, which places non-null entries before null ones.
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
			if(fieldName == FieldName_name)
			{
				m_name = value;
			}
			else if(fieldName == FieldName_storyText)
			{
				if(fieldIndex < 0)
				{
					return false;
				}

				// Missing slots are filled with empty strings. For example, writing index 2 into
				// an empty list adds three entries and then sets the last one, so gaps read back
				// as "".
				while(fieldIndex >= m_storyTexts.Count)
				{
					m_storyTexts.Add(string.Empty);
				}

				m_storyTexts[fieldIndex] = value;
			}
			else if(fieldName == FieldName_storyName)
			{
				if(fieldIndex < 0)
				{
					return false;
				}

				while(fieldIndex >= m_storyNames.Count)
				{
					m_storyNames.Add(string.Empty);
				}

				m_storyNames[fieldIndex] = value;
			}
			else
			{
				return false;
			}
			
			return true;
		}
		
		public static int BinarySearch(int id, List<GameEpisodeText> items)
		{
			lock(SearchHelper)
			{
				SearchHelper.m_id = id;
				// Entries must be sorted by id. A negative result is the complement of the
				// insertion point for an id that is not present.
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
	public class GameEpisodeTextStorage : TextStorageBase<int, GameEpisodeText>
	{

		public GameEpisodeTextStorage() : base()
		{
		}
		
		protected override string AssetPath { get { return "assets/resources/localization/{0}/gameEpisodes.txt"; } }
		
		protected override string KeyPrefix { get { return "gameEpisode"; } }

		protected override string CsvLinePath { get { return "GameEpisodes/"; } }

		/*--------------------------------------------------------------
									PRIVATE FUNCTIONS
		--------------------------------------------------------------*/
		protected override GameEpisodeText CreateValue(int key)
		{
			return new GameEpisodeText(key);
		}
		
		protected override int BinarySearch(int key, List<GameEpisodeText> values)
		{
			return GameEpisodeText.BinarySearch(key, values);
		}
		
		protected override bool TrySetValue(Language language, string key, string _value)
		{
			var id = -1;
			var fieldName = string.Empty;
			var fieldIndex = 0;

			if(TryParseKey(key, out id, out fieldName, out fieldIndex) == false)
			{
				Debug.LogError(string.Format("Parse Key '{0}' failed", key));
				return false;
			}

			// The parsed id selects the language entry, and the entry's own TrySetValue decides
			// whether the field name and index are valid.
			return this[language, id].TrySetValue(fieldName, fieldIndex, _value);
		}

		protected override void WriteValueToFile(GameEpisodeText _value, Action<String> writeLine)
		{
			var key = _value.Key;
			// Episodes whose id is not accepted by GameEpisode.Exist produce no lines.
			if (!GameEpisode.Exist(key))
			{
				return;
			}

			// Name, story texts and story names are written.
			writeLine(GetKeyValueLine(key, GameEpisodeText.FieldName_name, _value.Name));
			
			for (var i=0; i<_value.StoryTexts.Count; ++i)
			{
				writeLine(GetKeyValueLine(key, GameEpisodeText.FieldName_storyText, i, _value.StoryTexts[i]));
			}

			for (var i=0; i<_value.StoryNames.Count; ++i)
			{
				writeLine(GetKeyValueLine(key, GameEpisodeText.FieldName_storyName, i, _value.StoryNames[i]));
			}
		}
		
		protected override void WriteValueToCsvFile(int key, Action<String> write, Action writeLineEnd, Language sourceLanguage, Language[] translations)
		{
			var source = this[sourceLanguage, key];
			var description = this.GetDescriptionString(key);

			// Writes the name row first, then one row for each story text the source language has.
			// A translation with fewer story texts gets an empty cell at that position.
			write(this.GetKeyForCsvFile(key, GameEpisodeText.FieldName_name));
			write(source.Name);

			foreach (var language in translations)
			{
				write(this[language, key].Name);
			}
			
			write(description);
			writeLineEnd();

			for (var i=0; i<source.StoryTexts.Count; ++i)
			{
				write(this.GetKeyForCsvFile(key, GameEpisodeText.FieldName_storyText, i));
				write(source.StoryTexts[i]);

				foreach (var language in translations)
				{
					var texts = this[language, key].StoryTexts;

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
			// The description is the 1-based position of the first item with this id in
			// GameEpisodeStorage.Instance.Items, as two digits. An id found at index 0 gives
			// "episode 01", and one at index 11 gives "episode 12"; with no match the result is
			// empty.
			var datas = GameEpisodeStorage.Instance.Items;
			for(var i=0; i<datas.Count; ++i)
			{
				if (datas[i].Id == key)
				{
					return string.Format("episode {0:D2}", i + 1);
				}
			}
			
			return string.Empty;
		}


		private bool TryParseKey( string key, out int id, out string fieldName, out int fieldIndex )
		{
			id = -1;
			fieldName = string.Empty;
			fieldIndex = 0;
			
			if( string.IsNullOrEmpty(key) == true )
			{
				return false;
			}
			
			var lineStrings = key.Split('_');
			
			// The split must give exactly four parts, prefix, id, field and index, as in
			// "gameEpisode_3_story_0". Any other count is logged here.
			if( lineStrings.Length != 4 )
			{
				Debug.LogError( "Unexpected key format: " + key );
				return false;
			}
			
			// The prefix must equal KeyPrefix exactly, so keys from another storage are rejected.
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
