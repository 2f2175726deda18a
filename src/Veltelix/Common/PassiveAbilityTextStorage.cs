/*
 * Adapts the generic text storage to passive-ability texts: it supplies the asset path, key prefix
 * and CSV folder, creates empty entries, and converts between PassiveAbilityText objects and flat
 * keyed lines. Incoming keys of the form prefix_id_field_index are parsed and routed to the
 * entry's TrySetValue. Outgoing text lines and CSV rows are written per list index, all
 * descriptions first and then all names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Veltelix.Common
{
	//--------------------------------
	// パッシブアビリティのテキストストレージ
	//--------------------------------
	[Serializable]
	public class PassiveAbilityTextStorage : TextStorageBase< int, PassiveAbilityText >
	{
		protected override string AssetPath { get{ return "assets/resources/localization/{0}/passiveAbilities.txt"; } }

		protected override string KeyPrefix{ get{ return "passiveAbility"; } }

		protected override string CsvLinePath { get{ return "PassiveAbilities/"; } }

		protected override PassiveAbilityText CreateValue( int key )
		{
			return new PassiveAbilityText(key);
		}

		protected override int BinarySearch( int key, List<PassiveAbilityText> values )
		{
			return PassiveAbilityText.BinarySearch( key, values );
		}

		protected override bool TrySetValue( Language language, string key, string value )
		{
			int id = -1;
			string fieldName = string.Empty;
			int fieldIndex = 0;
			if( !TryParseKey( key, out id, out fieldName, out fieldIndex ) ){ Debug.LogError( string.Format("Parse Key '{0}' failed", key) ); return false; }

			// The field index selects which name/description pair is set. For example,
			// passiveAbility_3_name_2 grows entry 3 to at least three pairs before setting the
			// third name.
			return this[language, id].TrySetValue( fieldName, fieldIndex, value );
		}

		protected override void WriteValueToFile( PassiveAbilityText value, System.Action<string> writeLine )
		{
			int id = value.Key;
			// Entries whose id PassiveAbilityData.Exist does not report are left out of the
			// written file.
			if( !PassiveAbilityData.Exist(id) ) return;

			for( int i=0; i<value.Count; i++ ){ writeLine( GetKeyValueLine( id, PassiveAbilityText.FieldName_desc, i, value.Get(i).Desc ) ); }
			for( int i=0; i<value.Count; i++ ){ writeLine( GetKeyValueLine( id, PassiveAbilityText.FieldName_name, i, value.Get(i).Name ) ); }
		}

		protected override void WriteValueToCsvFile( int key, System.Action<string> write, System.Action writeLineEnd, Language sourceLanguage, Language[] translations )
		{
			var source = this[sourceLanguage, key];
			var descriptionString = GetDescriptionString(key);

			for( int i=0; i<source.Count; i++ )
			{
				write( GetKeyForCsvFile( key, PassiveAbilityText.FieldName_desc, i ) );
				write( source.Get(i).Desc );
				// Calling Get on each translation pads that translation's list up to the source's
				// length, so every row has one cell per language even when a translation has fewer
				// pairs.
				foreach( var language in translations ){ write( this[language, key].Get(i).Desc ); }
				write( descriptionString );

				writeLineEnd();
			}

			for( int i=0; i<source.Count; i++ )
			{
				write( GetKeyForCsvFile( key, PassiveAbilityText.FieldName_name, i ) );
				write( source.Get(i).Name );
				foreach( var language in translations ){ write( this[language, key].Get(i).Name ); }
				write( descriptionString );

				writeLineEnd();
			}
		}

		/// <summary>
		/// Passive abilities get no description text, so every CSV row ends with an empty cell.
		/// </summary>
		string GetDescriptionString( int key )
		{
			return string.Empty;
		}

		bool TryParseKey( string key, out int id, out string fieldName, out int fieldIndex )
		{
			id = -1;
			fieldName = string.Empty;
			fieldIndex = 0;
			if( string.IsNullOrEmpty( key ) ) return false;

			var elements = key.Split( new char[]{'_'} );
			// Keys must split on '_' into exactly four parts: prefix, id, field name and index.
			// For example, "passiveAbility_12_desc_0" gives id 12, field desc and index 0. A wrong
			// part count is logged, while a wrong prefix or a non-numeric id or index fails
			// without a log.
			if( elements.Length != 4 ){ Debug.LogError("Unexpected key format: " + key); return false; }
			if( elements[0] != KeyPrefix ) return false;

			if( !int.TryParse( elements[1], out id ) ) return false;
			fieldName = elements[2];

			if( !int.TryParse( elements[3], out fieldIndex ) ) return false;

			return true;
		}
	}
}
