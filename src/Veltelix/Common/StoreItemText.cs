/*
 * Holds the localized name and description of one store item, keyed by an integer id. The storage
 * class sets them through TrySetValue by field name. It finds entries in an id-sorted list with
 * BinarySearch, which reuses one locked static search key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Veltelix.Common
{
	//--------------------------------
	// 商品画面用アイテムのローカライズ用テキスト
	//--------------------------------
	[Serializable]
	public class StoreItemText : System.IComparable<int>, ITextData<int, StoreItemText>, System.IComparable<StoreItemText>
	{
		public const string FieldName_desc = "desc";
		public const string FieldName_name = "name";

		[SerializeField] int m_id = -1;
		[SerializeField] string m_name = string.Empty;
		[SerializeField] string m_desc = string.Empty;

		public StoreItemText( int id )
		{
			m_id = id;
		}

		static StoreItemText SearchHelper = new StoreItemText( 0 );

		public int Key { get { return m_id; } }
		public string Name { get { return m_name; } }
		public string Desc { get { return m_desc; } }
		
		public void CopyValueTo( StoreItemText other )
		{
			// The name gains a "_copy" suffix, and the target keeps its own id.
			other.m_name = m_name + "_copy";
			other.m_desc = m_desc;
		}

		public int CompareTo( StoreItemText other ) { return other == null ? -1 : m_id.CompareTo( other.m_id ); }

		public int CompareTo( int other ) { return m_id.CompareTo( other ); }

		public bool TrySetValue( string fieldName, int fieldIndex, string value )
		{
			// There is only one name and one description, so fieldIndex is ignored. Any other
			// field name returns false without making changes.
			if( fieldName == FieldName_desc ) { m_desc = value; }
			else if( fieldName == FieldName_name ) { m_name = value; }
			else
			{
				return false;
			}

			return true;
		}
		
		public static int BinarySearch( int id, List<StoreItemText> items )
		{
			int itemIndex = -1;
			lock( SearchHelper )
			{
				SearchHelper.m_id = id;
				itemIndex = items.BinarySearch( SearchHelper );
			}
			return itemIndex;
		}
	}
}
