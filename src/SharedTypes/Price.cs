/*
 * An immutable pairing of a resource and an amount, serialized through private fields by Unity and
 * protobuf-net.
 */
using System;
using UnityEngine;
using ProtoBuf;

namespace SharedTypes
{
	[Serializable]
  	[ProtoContract]
	public class Price
	{
		[SerializeField] [ProtoMember(1)] private UserResource _resource;
		[SerializeField] [ProtoMember(2)] private int _value;

		/// <summary>
		/// Parameterless constructor leaves the resource and the amount at their defaults.
		/// </summary>
		public Price() {}

		public Price(UserResource resource, int value)
		{
			_resource = resource;
			_value = value;
		}

		public UserResource resource
		{
			get { return _resource; }
		}

		public int value
		{
			get { return _value; }
		}
	}
}
