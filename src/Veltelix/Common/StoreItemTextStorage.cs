/*
 * Adapts the generic text storage to store-item texts, with its own asset path, key prefix and CSV
 * folder. Incoming keys are parsed into id, field and index, then applied to the item's entry.
 * Outgoing, each item yields a description line and a name line, or two CSV rows of key, source
 * text, one cell per translation and an empty description.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Veltelix.Common
{
	//--------------------------------
	// 商品画面用アイテムのテキストストレージ
	//--------------------------------
	[Serializable]
	public class StoreItemTextStorage : TextStorageBase< int, StoreItemText >
	{
		protected override string AssetPath { get{ return "assets/resources/localization/{0}/storeItems.txt"; } }

		protected override string KeyPrefix{ get{ return "storeItem"; } }

		protected override string CsvLinePath { get{ return "StoreItems/"; } }

		protected override StoreItemText CreateValue( int key )
		{
			return new StoreItemText(key);
		}

		protected override int BinarySearch( int key, List<StoreItemText> values )
		{
			return StoreItemText.BinarySearch( key, values );
		}

		protected override bool TrySetValue( Language language, string key, string value )
		{
			int id = -1;
			string fieldName = string.Empty;
			int fieldIndex = 0;
			if( !TryParseKey( key, out id, out fieldName, out fieldIndex ) ){ Debug.LogError( string.Format("Parse Key '{0}' failed", key) ); return false; }

			// The parsed index must still be numeric even though StoreItemText ignores it.
			return this[language, id].TrySetValue( fieldName, fieldIndex, value );
		}

		protected override void WriteValueToFile( StoreItemText value, System.Action<string> writeLine )
		{
			int id = value.Key;
			// Items that StoreItemData.Exist does not report produce no lines.
			if( !StoreItemData.Exist(id) ) return;

			writeLine( GetKeyValueLine( id, StoreItemText.FieldName_desc, value.Desc ) );
			writeLine( GetKeyValueLine( id, StoreItemText.FieldName_name, value.Name ) );
		}

		protected override void WriteValueToCsvFile( int key, System.Action<string> write, System.Action writeLineEnd, Language sourceLanguage, Language[] translations )
		{
			var source = this[sourceLanguage, key];
			var descriptionString = GetDescriptionString(key);

			write( GetKeyForCsvFile( key, StoreItemText.FieldName_desc ) );
			write( source.Desc );
			foreach( var language in translations ){ write( this[language, key].Desc ); }
			write( descriptionString );

			writeLineEnd();

			write( GetKeyForCsvFile( key, StoreItemText.FieldName_name ) );
			write( source.Name );
			foreach( var language in translations ){ write( this[language, key].Name ); }
			write( descriptionString );

			writeLineEnd();
		}

		/// <summary>
		/// Store items get no description text, so the last CSV cell is always empty.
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
			// Keys need exactly four '_'-separated parts, e.g. "storeItem_5_name_0". A wrong part
			// count is logged, while a wrong prefix or a non-numeric id or index returns false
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
