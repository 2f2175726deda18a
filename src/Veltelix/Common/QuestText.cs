/*
 * Holds the localized texts of one quest, keyed by an integer id: single strings for name,
 * character name, status, completion and hint, plus four indexed lists for briefing and debriefing
 * texts and their names. The storage class fills it through TrySetValue using the field-name
 * constants, and reads it back through properties that expose the lists as read-only views.
 * Instances order by id, so BinarySearch can locate one in an id-sorted list using a shared search
 * key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Veltelix.Common
{
	// クエストのローカライズ用テキスト
	[Serializable]
	public class QuestText : System.IComparable<int>, ITextData<int, QuestText>, System.IComparable<QuestText>
	{
		/// <summary>
		/// These strings form the field part of storage keys. Matching in TrySetValue is exact and
		/// case-sensitive, and the names must not contain '_', because the storage splits keys on
		/// it.
		/// </summary>
		public const string FieldName_briefing		 = "briefing";
		public const string FieldName_briefingNames	 = "briefingNames";
		public const string FieldName_charName		 = "charName";
		public const string FieldName_completionText = "completion";
		public const string FieldName_debriefingNames = "debriefingNames";
		public const string FieldName_debriefingText = "debriefingText";
		public const string FieldName_hint = "hint";
		public const string FieldName_name			 = "name";
		public const string FieldName_statusText	 = "status";

		[SerializeField] int m_id = -1;
		[SerializeField] string m_name = string.Empty;
		[SerializeField] string m_charName = string.Empty;
		[SerializeField] List<string> m_briefingTexts = new List<string>();
		[SerializeField] List<string> m_briefingNames = new List<string>();
		[SerializeField] List<string> m_debriefingTexts = new List<string>();
		[SerializeField] List<string> m_debriefingNames = new List<string>();
		[SerializeField] string m_statusText = string.Empty;
		[SerializeField] string m_completionText = string.Empty;
		[SerializeField] string m_hint = string.Empty;

		public QuestText( int id )
		{
			m_id = id;
		}

		static QuestText SearchHelper = new QuestText( 0 );

		public int Key { get { return m_id; } }

		public string Name		 { get { return m_name; } }
		public string CharName	 { get { return m_charName; } }
		public string StatusText { get { return m_statusText; } }
		public string CompletionText { get { return m_completionText; } }
		public string Hint { get { return m_hint; } }
		/// <summary>
		/// These are read-only wrappers over the live lists: callers can't modify them, and a view
		/// reflects later changes made through TrySetValue.
		/// </summary>
		public ReadOnlyCollection<string> BriefingTexts	 { get { return m_briefingTexts.AsReadOnly(); } }
		public ReadOnlyCollection<string> BriefingNames	 { get { return m_briefingNames.AsReadOnly(); } }
		public ReadOnlyCollection<string> DebriefingTexts { get { return m_debriefingTexts.AsReadOnly(); } }
		public ReadOnlyCollection<string> DebriefingNames { get { return m_debriefingNames.AsReadOnly(); } }
		
		public void CopyValueTo( QuestText other )
		{
			// Every list is copied into a new List, so later edits to one quest's lines don't show
			// up in the other. The name gains a "_copy" suffix, and the id is not copied.
			other.m_name			  = m_name + "_copy";
			other.m_charName		  = m_charName;
			other.m_briefingTexts	  = new List<string>( m_briefingTexts );
			other.m_briefingNames	  = new List<string>( m_briefingNames );
			other.m_debriefingTexts	  = new List<string>( m_debriefingTexts );
			other.m_debriefingNames   = new List<string>( m_debriefingNames );
			other.m_statusText 		  = m_statusText;
			other.m_completionText	  = m_completionText;
			other.m_hint			  = m_hint;
		}

		public int CompareTo( QuestText other ) { return other == null ? -1 : m_id.CompareTo( other.m_id ); }

		public int CompareTo( int other ) { return m_id.CompareTo( other ); }

		public bool TrySetValue( string fieldName, int fieldIndex, string value )
		{
			if( fieldName == FieldName_briefing )
			{
				// The four list fields reject a negative index and pad with empty strings up to
				// it. Example: setting briefing index 2 on an empty list adds three entries, the
				// first two empty. The scalar fields ignore fieldIndex.
				if( fieldIndex < 0 ) return false;
				while( fieldIndex >= m_briefingTexts.Count ) m_briefingTexts.Add( string.Empty );
				m_briefingTexts[ fieldIndex ] = value;
			}
			else if( fieldName == FieldName_briefingNames )
			{
				if( fieldIndex < 0 ) return false;
				while( fieldIndex >= m_briefingNames.Count ) m_briefingNames.Add( string.Empty );
				m_briefingNames[ fieldIndex ] = value;
			}
			else if( fieldName == FieldName_debriefingText )
			{
				if( fieldIndex < 0 ) return false;
				while( fieldIndex >= m_debriefingTexts.Count ) m_debriefingTexts.Add( string.Empty );
				m_debriefingTexts[ fieldIndex ] = value;
			}
			else if( fieldName == FieldName_debriefingNames )
			{
				if( fieldIndex < 0 ) return false;
				while( fieldIndex >= m_debriefingNames.Count ) m_debriefingNames.Add( string.Empty );
				m_debriefingNames[ fieldIndex ] = value;
			}
			else if( fieldName == FieldName_charName ) { m_charName = value; }
			else if( fieldName == FieldName_completionText ) { m_completionText = value; }
			else if( fieldName == FieldName_hint ) { m_hint = value; }
			else if( fieldName == FieldName_name ) { m_name = value; }
			else if( fieldName == FieldName_statusText ) { m_statusText = value; }
			else
			{
				// An unknown field name changes nothing and reports false.
				return false;
			}

			return true;
		}
		
		public static int BinarySearch( int id, List<QuestText> items )
		{
			int itemIndex = -1;
			// The lock serializes use of the one static search key, whose id is overwritten on
			// each call. Items must be sorted by id, and a miss returns a negative number.
			lock( SearchHelper )
			{
				SearchHelper.m_id = id;
				itemIndex = items.BinarySearch( SearchHelper );
			}
			return itemIndex;
		}
	}
}
