/*
 * Stores leaderboard text per language, keyed by integer id. Each LeaderboardText holds just a
 * name and a description, set from keys of the form "leaderboard_<id>_<field>_<index>". The
 * storage parses each key and passes the value to the matching entry. It writes both fields as
 * key/value lines for leaderboards that LeaderboardData.Exist accepts, and exports one CSV row per
 * field.
 */
namespace Veltelix.Common
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	[Serializable]
	public class LeaderboardText : IComparable<int>, ITextData<int, LeaderboardText>, IComparable<LeaderboardText>
	{
		public const string FieldName_description = "description";
		public const string FieldName_name = "name";
		
		[SerializeField]
		private int m_id = -1;
		
		[SerializeField]
		private string m_description = string.Empty;

		[SerializeField]
		private string m_name = string.Empty;

		public LeaderboardText(int id)
		{
			m_id = id;
		}

		/// <summary>
		/// This shared probe has its id reassigned inside a lock on itself for each BinarySearch,
		/// so the search compares against the requested id.
		/// </summary>
		private static LeaderboardText SearchHelper = new LeaderboardText(0);

		public int Key { get { return m_id; } }
		
		public string Description { get { return m_description; } }

		public string Name { get { return m_name; } }

		/// <summary>
		/// The description is copied unchanged, while the name gets "_copy" appended. The id of
		/// other is kept.
		/// </summary>
		public void CopyValueTo(LeaderboardText other)
		{
			other.m_description = this.m_description;
			other.m_name = this.m_name + "_copy";
		}
		
		public int CompareTo(LeaderboardText other)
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
			// Both fields are single values, so fieldIndex is ignored. Any field name other than
			// "name" or "description" returns false and changes nothing.
			switch(fieldName)
			{
			case FieldName_name:
				m_name = value;
				break;
				
			case FieldName_description:
				m_description = value;
				break;
				
			default:
				return false;
			}
			
			return true;
		}
		
		public static int BinarySearch(int id, List<LeaderboardText> items)
		{
			lock(SearchHelper)
			{
				SearchHelper.m_id = id;
				// The items must be sorted by id. A negative result is the complement of the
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
	public class LeaderboardTextStorage : TextStorageBase<int, LeaderboardText>
	{

		public LeaderboardTextStorage() : base()
		{
		}
		
		protected override string AssetPath { get { return "assets/resources/localization/{0}/leaderboards.txt"; } }
		
		protected override string KeyPrefix { get { return "leaderboard"; } }

		protected override string CsvLinePath { get { return "Leaderboards/"; } }

		/*--------------------------------------------------------------
									PRIVATE FUNCTIONS
		--------------------------------------------------------------*/
		protected override LeaderboardText CreateValue(int key)
		{
			return new LeaderboardText(key);
		}
		
		protected override int BinarySearch(int key, List<LeaderboardText> values)
		{
			return LeaderboardText.BinarySearch(key, values);
		}
		
		protected override bool TrySetValue(Language language, string key, string _value)
		{
			var id = -1;
			var fieldName = string.Empty;
			var fieldIndex = 0;

			// On failure the full key is logged and no entry is touched.
			if(TryParseKey(key, out id, out fieldName, out fieldIndex) == false)
			{
				Debug.LogError(string.Format("Parse Key '{0}' failed", key));
				return false;
			}

			return this[language, id].TrySetValue(fieldName, fieldIndex, _value);
		}

		protected override void WriteValueToFile(LeaderboardText _value, Action<String> writeLine)
		{
			var key = _value.Key;
			// Leaderboards that LeaderboardData.Exist rejects produce no lines.
			if (!LeaderboardData.Exist(key))
			{
				return;
			}

			writeLine(GetKeyValueLine(key, LeaderboardText.FieldName_description, _value.Description));
			writeLine(GetKeyValueLine(key, LeaderboardText.FieldName_name, _value.Name));
		}
		
		protected override void WriteValueToCsvFile(int key, Action<String> write, Action writeLineEnd, Language sourceLanguage, Language[] translations)
		{
			var source = this[sourceLanguage, key];
			var description = this.GetDescriptionString(key);

			// Two rows are written, description first and then name. Each row holds the source
			// value, one cell per translation and the description column, which
			// GetDescriptionString returns as empty here.
			write(this.GetKeyForCsvFile(key, LeaderboardText.FieldName_description));
			write(source.Description);

			foreach (var language in translations)
			{
				write(this[language, key].Description);
			}

			write(description);
			writeLineEnd();

			write(this.GetKeyForCsvFile(key, LeaderboardText.FieldName_name));
			write(source.Name);

			foreach (var language in translations)
			{
				write(this[language, key].Name);
			}
			
			write(description);
			writeLineEnd();

		}

		private string GetDescriptionString(int key)
		{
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
			
			// Even though the index is not used, the key still needs four segments, as in
			// "leaderboard_5_name_0". Any other count is logged here.
			if( lineStrings.Length != 4 )
			{
				Debug.LogError( "Unexpected key format: " + key );
				return false;
			}
			
			if(lineStrings[0] != this.KeyPrefix)
			{
				return false;
			}
			
			// The id must parse as an integer. A failure here or at the index segment returns
			// false without a log of its own.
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
