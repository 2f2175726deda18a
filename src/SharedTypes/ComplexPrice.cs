/*
 * Holds a list of prices that both Unity and protobuf-net serialize through the private field, and
 * can replace or create the first entry as the default price.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using ProtoBuf;

namespace SharedTypes
{
	[Serializable]
	[ProtoContract]
	public class ComplexPrice
	{
		[ProtoMember(1)][SerializeField] private List<Price> _list = new List<Price>();

		public ComplexPrice() { }
		                       
		public ReadOnlyCollection<Price> list 
		{ 
			get { return _list.AsReadOnly(); }
		}

		/// <summary>
		/// Price is immutable, so the first entry is swapped for a new one that keeps its resource;
		/// an empty list gets an ETHER price instead.
		/// </summary>
		public void setDefaultPrice(int value)
		{
			if (_list.Count > 0)
			{
				_list[0] = new Price(_list[0].resource, value);
			}
			else
			{
				_list.Add(new Price(UserResource.ETHER, value));
			}
		}
	}
}
