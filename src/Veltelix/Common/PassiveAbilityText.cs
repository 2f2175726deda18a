/*
 * Holds the localized texts of one passive ability, keyed by an integer id, as a growable list of
 * name/description pairs. The storage class fills it field by field through TrySetValue.
 * TrySetValue reaches the list through Get, so missing slots are created on demand. Instances
 * order by id, and BinarySearch finds one in an id-sorted list by reusing a single shared search
 * key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Veltelix.Common
{
	//--------------------------------
	// パッシブアビリティのローカライズ用テキスト
	//--------------------------------
	[Serializable]
	public class PassiveAbilityText : System.IComparable<int>, ITextData<int, PassiveAbilityText>, System.IComparable<PassiveAbilityText>
	{
		public const string FieldName_desc = "desc";
		public const string FieldName_name = "name";

		[SerializeField] int m_id = -1;
		[SerializeField] List<Item> m_texts = new List<Item>();

		public PassiveAbilityText( int id )
		{
			m_id = id;
		}

		static PassiveAbilityText SearchHelper = new PassiveAbilityText( 0 );

		public int Key { get { return m_id; } }

		public int Count { get { return m_texts.Count; } }

		/// <summary>
		/// Returns null for a negative index. Past the end it appends empty Items until the index
		/// exists, so even a read grows the list. Example: with Count 1, Get(3) adds three Items
		/// and Count becomes 4.
		/// </summary>
		public Item Get( int index )
		{
			if( index < 0 ) return null;
			if( index < m_texts.Count ) return m_texts[index];

			while( index >= m_texts.Count )	m_texts.Add( new Item() );
			return m_texts[index];
		}

		public void CopyValueTo( PassiveAbilityText other )
		{
			// Replaces the target's entries rather than merging with them. Names get a "_copy"
			// suffix, descriptions are copied as is, and the target keeps its own id.
			other.m_texts.Clear();
			for( int i=0; i<Count; i++ )
			{
				var item = new Item();
				item.Name = m_texts[i].Name + "_copy";
				item.Desc = m_texts[i].Desc;
				other.m_texts.Add(item);
			}
		}

		public int CompareTo( PassiveAbilityText other ) { return other == null ? -1 : m_id.CompareTo( other.m_id ); }

		public int CompareTo( int other ) { return m_id.CompareTo( other ); }

		public bool TrySetValue( string fieldName, int fieldIndex, string value )
		{
			if( fieldName == FieldName_desc ){ Get(fieldIndex).Desc = value; }
			else if( fieldName == FieldName_name ){ Get(fieldIndex).Name = value; }
			else
			{
				return false;
			}

			return true;
		}
		
		public static int BinarySearch( int id, List<PassiveAbilityText> items )
		{
			int itemIndex = -1;
			// The shared key's id is overwritten on every call, so the lock keeps concurrent
			// searches from seeing each other's id. The list must be sorted by id, and a miss
			// yields a negative number.
			lock( SearchHelper )
			{
				SearchHelper.m_id = id;
				itemIndex = items.BinarySearch( SearchHelper );
			}
			return itemIndex;
		}

		//--------------------------------
		/// <summary>
		/// ローカライズテキスト1個あたりのデータセット
		/// </summary>
		[Serializable]
		public class Item
		{
			[SerializeField] string m_name = string.Empty;
			[SerializeField] string m_desc = string.Empty;

			public Item(){}

			/// <summary>
			/// 名前
			/// </summary>
			public string Name
			{
				get{ return m_name; }
				set{ m_name = value; }
			}

			/// <summary>
			/// 説明文
			/// </summary>
			public string Desc
			{
				get{ return m_desc; }
				set{ m_desc = value; }
			}
		}
	}
}
