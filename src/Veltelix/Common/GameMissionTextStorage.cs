/*
 * Stores game mission text per language, keyed by integer id. Each GameMissionText holds a name, a
 * description, and indexed lists of story texts, story names and hints. Keys of the form
 * "gameMission_<id>_<field>_<index>" are parsed and sent to the matching entry. Missions that
 * GameMission.Exist accepts are written back as key/value lines. In the CSV export every field and
 * list item becomes a row, labelled with the mission's episode and mission numbers.
 */
namespace Veltelix.Common
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	[Serializable]
	public class GameMissionText : IComparable<int>, ITextData<int, GameMissionText>, IComparable<GameMissionText>
	{
		/// <summary>
		/// These constants are the field segment of a key and are matched exactly by TrySetValue.
		/// "stName" is the story-name field.
		/// </summary>
		public const string FieldName_desc = "desc";
		public const string FieldName_name = "name";
		public const string FieldName_storyText = "story";
		public const string FieldName_storyName = "stName";
		public const string FieldName_hint = "hint";

		[SerializeField]
		private int m_id = -1;
		
		[SerializeField]
		private string m_name = string.Empty;

		[SerializeField]
		private string m_desc = string.Empty;
		
		[SerializeField]
		private List<string> m_storyTexts = new List<string>();

		[SerializeField]
		private List<string> m_storyNames = new List<string>();

		[SerializeField]
		private List<string> m_hints = new List<string>();

		public GameMissionText(int id)
		{
			m_id = id;
		}

		/// <summary>
		/// This probe is reused by every BinarySearch. Its id is reassigned inside a lock on it, so
		/// concurrent searches cannot overwrite each other's id.
		/// </summary>
		private static GameMissionText SearchHelper = new GameMissionText(0);

		public int Key { get { return m_id; } }
		
		public string Name { get { return m_name; } set { m_name = value; } }

		public string Desc { get { return m_desc; } }

		public System.Collections.ObjectModel.ReadOnlyCollection<string> StoryTexts { get { return m_storyTexts.AsReadOnly(); } }

		public System.Collections.ObjectModel.ReadOnlyCollection<string> StoryNames { get { return m_storyNames.AsReadOnly(); } }

		public System.Collections.ObjectModel.ReadOnlyCollection<string> Hints { get { return m_hints.AsReadOnly(); } }

		/// <summary>
		/// Every field except the id is copied. The name gets "_copy" appended, the description is
		/// copied as is, and the three lists are copied into new List instances.
		/// </summary>
		public void CopyValueTo(GameMissionText other)
		{
			other.m_name = this.m_name + "_copy";
			other.m_desc = this.m_desc;
			other.m_storyTexts = new List<string>(this.m_storyTexts);
			other.m_storyNames = new List<string>(this.m_storyNames);
			other.m_hints = new List<string>(this.m_hints);
		}
		
		public int CompareTo(GameMissionText other)
		{
			// A null other compares as -1, so non-null items sort before null.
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
			// Desc and name are single values, so fieldIndex is ignored for them and even a
			// negative index is accepted.
			if(fieldName == FieldName_desc)
			{
				m_desc = value;
			}
			else if(fieldName == FieldName_name)
			{
				m_name = value;
			}
			else if(fieldName == FieldName_storyText)
			{
				if(fieldIndex < 0)
				{
					return false;
				}

				// Pads with empty strings up to the index. With 2 story texts and fieldIndex 4,
				// entries 2, 3 and 4 are added and then entry 4 is set.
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
			else if(fieldName == FieldName_hint)
			{
				if(fieldIndex < 0)
				{
					return false;
				}

				while(fieldIndex >= m_hints.Count)
				{
					m_hints.Add(string.Empty);
				}

				m_hints[fieldIndex] = value;
			}
			else
			{
				return false;
			}
			
			return true;
		}
		
		public static int BinarySearch(int id, List<GameMissionText> items)
		{
			// List.BinarySearch needs the list sorted by id. It returns the index when found,
			// otherwise the complement of where the id would be inserted.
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
	public class GameMissionTextStorage : TextStorageBase<int, GameMissionText>
	{

		public GameMissionTextStorage() : base()
		{
		}
		
		protected override string AssetPath { get { return "assets/resources/localization/{0}/gameMissions.txt"; } }
		
		protected override string KeyPrefix { get { return "gameMission"; } }

		protected override string CsvLinePath { get { return "GameMissions/"; } }

		/*--------------------------------------------------------------
									PRIVATE FUNCTIONS
		--------------------------------------------------------------*/
		protected override GameMissionText CreateValue(int key)
		{
			return new GameMissionText(key);
		}
		
		protected override int BinarySearch(int key, List<GameMissionText> values)
		{
			return GameMissionText.BinarySearch(key, values);
		}
		
		protected override bool TrySetValue(Language language, string key, string _value)
		{
			var id = -1;
			var fieldName = string.Empty;
			var fieldIndex = 0;

			// A parse failure is logged with the key and leaves every entry untouched.
			if(TryParseKey(key, out id, out fieldName, out fieldIndex) == false)
			{
				Debug.LogError(string.Format("Parse Key '{0}' failed", key));
				return false;
			}

			return this[language, id].TrySetValue(fieldName, fieldIndex, _value);
		}

		protected override void WriteValueToFile(GameMissionText _value, Action<String> writeLine)
		{
			var key = _value.Key;
			// Missions rejected by GameMission.Exist write nothing.
			if (!GameMission.Exist(key))
			{
				return;
			}

			// Fields are written in a fixed order: desc, name, story texts, story names, then
			// hints.
			writeLine(GetKeyValueLine(key, GameMissionText.FieldName_desc, _value.Desc));
			writeLine(GetKeyValueLine(key, GameMissionText.FieldName_name, _value.Name));
			
			for (var i=0; i<_value.StoryTexts.Count; ++i)
			{
				writeLine(GetKeyValueLine(key, GameMissionText.FieldName_storyText, i, _value.StoryTexts[i]));
			}
			
			for (var i=0; i<_value.StoryNames.Count; ++i)
			{
				writeLine(GetKeyValueLine(key, GameMissionText.FieldName_storyName, i, _value.StoryNames[i]));
			}
			
			for (var i=0; i<_value.Hints.Count; ++i)
			{
				writeLine(GetKeyValueLine(key, GameMissionText.FieldName_hint, i, _value.Hints[i]));
			}
		}
		
		protected override void WriteValueToCsvFile(int key, Action<String> write, Action writeLineEnd, Language sourceLanguage, Language[] translations)
		{
			var source = this[sourceLanguage, key];
			var description = this.GetDescriptionString(key);
			
			// The desc and name rows each carry the source value followed by one cell per
			// translation.
			write(this.GetKeyForCsvFile(key, GameMissionText.FieldName_desc));
			write(source.Desc);

			foreach (var language in translations)
			{
				write(this[language, key].Desc);
			}
			
			write(description);
			writeLineEnd();

			write(this.GetKeyForCsvFile(key, GameMissionText.FieldName_name));
			write(source.Name);

			foreach (var language in translations)
			{
				write(this[language, key].Name);
			}
			
			write(description);
			writeLineEnd();

			// Each list field gets as many rows as the source language has items. A translation
			// that is shorter gets an empty cell, and extra translation items are not exported.
			for (var i=0; i<source.StoryTexts.Count; ++i)
			{
				write(this.GetKeyForCsvFile(key, GameMissionText.FieldName_storyText, i));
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
			
			for (var i=0; i<source.StoryNames.Count; ++i)
			{
				write(this.GetKeyForCsvFile(key, GameMissionText.FieldName_storyName, i));
				write(source.StoryNames[i]);

				foreach (var language in translations)
				{
					var stNames = this[language, key].StoryNames;

					if (i < stNames.Count)
					{
						write(stNames[i]);
					}
					else
					{
						write(string.Empty);
					}
				}

				write(description);
				writeLineEnd();
			}
			
			for (var i=0; i<source.Hints.Count; ++i)
			{
				write(this.GetKeyForCsvFile(key, GameMissionText.FieldName_hint, i));
				write(source.Hints[i]);

				foreach (var language in translations)
				{
					var hints = this[language, key].Hints;

					if (i < hints.Count)
					{
						write(hints[i]);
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
			// The description comes from the first item in GameMissionStorage.Instance.Items with
			// this id. Both of its indices are shown 1-based with two digits: episodeIndex 0 and
			// mainMissionIndex 2 give "episode 01. mission 03". With no match the result is empty.
			var datas = GameMissionStorage.Instance.Items;
			foreach(var data in datas)
			{
				if (data.Id == key)
				{
					return string.Format("episode {0:D2}. mission {1:D2}", data.episodeIndex + 1, data.mainMissionIndex + 1);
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
			
			// A key must split into exactly four parts, so desc and name keys need a dummy index,
			// as in "gameMission_7_desc_0".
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
			
			// Both the id and the index must parse as integers; if either fails the method returns
			// false without logging here.
			if( int.TryParse( lineStrings[3], out fieldIndex ) == false )
			{
				return false;
			}
			
			return true;
		}
	}
}
