/*
 * Adapts the generic text storage to quest texts: asset path, key prefix, CSV folder, entry
 * creation and id lookup. Incoming prefix_id_field_index keys are parsed and handed to the quest
 * entry's TrySetValue. Outgoing, each quest becomes either key/value lines or CSV rows. A CSV row
 * holds the key, the source text, one cell per translation language, and a description naming the
 * mission whose quest line contains the quest. List fields produce one line or row per index, and
 * the five single fields produce one each.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Veltelix.Common
{
	[Serializable]
	public class QuestTextStorage : TextStorageBase< int, QuestText >
	{
		protected override string AssetPath { get{ return "assets/resources/localization/{0}/quests.txt"; } }

		protected override string KeyPrefix{ get{ return "quest"; } }

		protected override string CsvLinePath { get{ return "Quests/"; } }

		protected override QuestText CreateValue( int key )
		{
			return new QuestText(key);
		}

		protected override int BinarySearch( int key, List<QuestText> values )
		{
			return QuestText.BinarySearch( key, values );
		}

		protected override bool TrySetValue( Language language, string key, string value )
		{
			int id = -1;
			string fieldName = string.Empty;
			int fieldIndex = 0;
			if( !TryParseKey( key, out id, out fieldName, out fieldIndex ) ){ Debug.LogError( string.Format("Parse Key '{0}' failed", key) ); return false; }

			// For the single fields the index part of the key is parsed but then ignored, so any
			// number such as 0 works.
			return this[language, id].TrySetValue( fieldName, fieldIndex, value );
		}

		protected override void WriteValueToFile( QuestText value, System.Action<string> writeLine )
		{
			int id = value.Key;
			// Quests that QuestData.Exist does not report are skipped and produce no lines.
			if( !QuestData.Exist(id) ) return;

			// List fields are written first, names before texts, and then the single fields. The
			// single-field lines use the overload without an index.
			for( int i=0; i<value.BriefingNames.Count; i++ ){ writeLine( GetKeyValueLine( id, QuestText.FieldName_briefingNames, i, value.BriefingNames[i] ) ); }
			for( int i=0; i<value.BriefingTexts.Count; i++ ){ writeLine( GetKeyValueLine( id, QuestText.FieldName_briefing, i, value.BriefingTexts[i] ) ); }

			for( int i=0; i<value.DebriefingNames.Count; i++ ){ writeLine( GetKeyValueLine( id, QuestText.FieldName_debriefingNames, i, value.DebriefingNames[i] ) ); }
			for( int i=0; i<value.DebriefingTexts.Count; i++ ){ writeLine( GetKeyValueLine( id, QuestText.FieldName_debriefingText, i, value.DebriefingTexts[i] ) ); }

			writeLine( GetKeyValueLine( id, QuestText.FieldName_charName, value.CharName ) );
			writeLine( GetKeyValueLine( id, QuestText.FieldName_completionText, value.CompletionText ) );
			writeLine( GetKeyValueLine( id, QuestText.FieldName_hint, value.Hint ) );
			writeLine( GetKeyValueLine( id, QuestText.FieldName_name, value.Name ) );
			writeLine( GetKeyValueLine( id, QuestText.FieldName_statusText, value.StatusText ) );
		}

		protected override void WriteValueToCsvFile( int key, System.Action<string> write, System.Action writeLineEnd, Language sourceLanguage, Language[] translations )
		{
			var source = this[sourceLanguage, key];
			// Rows follow the source language's counts, in this order: briefing texts, briefing
			// names, debriefing names, debriefing texts, then the five single fields.
			var descriptionString = GetDescriptionString(key);

			for( int i=0; i<source.BriefingTexts.Count; i++ )
			{
				write( GetKeyForCsvFile( key, QuestText.FieldName_briefing, i ) );
				write( source.BriefingTexts[i] );
				foreach( var language in translations )
				{
					var destination = this[language, key].BriefingTexts;
					// A translation with fewer lines than the source gets an empty cell, which
					// keeps every row's column count equal. Example: if the source has 3 briefing
					// lines and a translation has 1, rows 2 and 3 write an empty cell for that
					// translation.
					if( i < destination.Count ) write( destination[i] );
					else write( string.Empty );
				}
				write( descriptionString );

				writeLineEnd();
			}

			for( int i=0; i<source.BriefingNames.Count; i++ )
			{
				write( GetKeyForCsvFile( key, QuestText.FieldName_briefingNames, i ) );
				write( source.BriefingNames[i] );
				foreach( var language in translations )
				{
					var destination = this[language, key].BriefingNames;
					if( i < destination.Count ) write( destination[i] );
					else write( string.Empty );
				}
				write( descriptionString );

				writeLineEnd();
			}

			for( int i=0; i<source.DebriefingNames.Count; i++ )
			{
				write( GetKeyForCsvFile( key, QuestText.FieldName_debriefingNames, i ) );
				write( source.DebriefingNames[i] );
				foreach( var language in translations )
				{
					var destination = this[language, key].DebriefingNames;
					if( i < destination.Count ) write( destination[i] );
					else write( string.Empty );
				}
				write( descriptionString );

				writeLineEnd();
			}

			for( int i=0; i<source.DebriefingTexts.Count; i++ )
			{
				write( GetKeyForCsvFile( key, QuestText.FieldName_debriefingText, i ) );
				write( source.DebriefingTexts[i] );
				foreach( var language in translations )
				{
					var destination = this[language, key].DebriefingTexts;
					if( i < destination.Count ) write( destination[i] );
					else write( string.Empty );
				}
				write( descriptionString );

				writeLineEnd();
			}

			// The single fields emit a row even when the source text is empty.
			write( GetKeyForCsvFile( key, QuestText.FieldName_charName ) );
			write( source.CharName );
			foreach( var language in translations ){ write( this[language, key].CharName ); }
			write( descriptionString );

			writeLineEnd();

			write( GetKeyForCsvFile( key, QuestText.FieldName_completionText ) );
			write( source.CompletionText );
			foreach( var language in translations ){ write( this[language, key].CompletionText ); }
			write( descriptionString );

			writeLineEnd();

			write( GetKeyForCsvFile( key, QuestText.FieldName_hint ) );
			write( source.Hint );
			foreach( var language in translations ){ write( this[language, key].Hint ); }
			write( descriptionString );

			writeLineEnd();

			write( GetKeyForCsvFile( key, QuestText.FieldName_name ) );
			write( source.Name );
			foreach( var language in translations ){ write( this[language, key].Name ); }
			write( descriptionString );

			writeLineEnd();

			write( GetKeyForCsvFile( key, QuestText.FieldName_statusText ) );
			write( source.StatusText );
			foreach( var language in translations ){ write( this[language, key].StatusText ); }
			write( descriptionString );

			writeLineEnd();
		}
		
		string GetDescriptionString( int key )
		{
			// Scans the GameMission items in order and uses the first whose questLine contains the
			// quest id. Indices are shown 1-based with two digits, so episodeIndex 0 and
			// mainMissionIndex 4 give "episode 01. mission 05". If no mission matches, the cell is
			// left empty.
			foreach( var mission in StorageBase<GameMission>.Instance.Items )
			{
				if( mission.questLine.Contains( key ) ) return string.Format( "episode {0:D2}. mission {1:D2}", mission.episodeIndex + 1, mission.mainMissionIndex + 1 );
			}
			return string.Empty;
		}

		bool TryParseKey( string key, out int id, out string fieldName, out int fieldIndex )
		{
			id = -1;
			fieldName = string.Empty;
			fieldIndex = 0;
			if( string.IsNullOrEmpty( key ) ) return false;

			var elements = key.Split( new char[]{'_'} );
			// Keys use the same four-part format as the other text storages: "quest_7_briefing_3"
			// yields id 7, field briefing and index 3. Only a wrong part count is logged; other
			// failures just return false.
			if( elements.Length != 4 ){ Debug.LogError("Unexpected key format: " + key); return false; }
			if( elements[0] != KeyPrefix ) return false;

			if( !int.TryParse( elements[1], out id ) ) return false;
			fieldName = elements[2];

			if( !int.TryParse( elements[3], out fieldIndex ) ) return false;

			return true;
		}
	}
}
