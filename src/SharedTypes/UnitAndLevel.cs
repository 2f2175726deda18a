/*
 * An immutable unit id, level and enabled flag, serialized by Unity and protobuf-net.
 */
using System;
using UnityEngine;
using ProtoBuf;

namespace SharedTypes
{
	[Serializable]
	[ProtoContract]
	public class UnitAndLevel
	{
		/// <summary>
		/// Chains to the two-argument constructor, giving an unset unit id of -1 at level 0; field
		/// initializers still leave _enabled true.
		/// </summary>
		public UnitAndLevel() : this(-1, 0) {}

		[SerializeField] [ProtoMember(1)] private int _unitId = -1;
		[SerializeField] [ProtoMember(2)] private int _level;
		/// <summary>
		/// IsRequired makes protobuf-net write the flag even when it holds its default value.
		/// </summary>
		[SerializeField] [ProtoMember(3, IsRequired = true)] private bool _enabled = true;

		public UnitAndLevel(int unitId, int level)
		{
			_unitId = unitId;
			_level = level;
		}

		public int unitId
		{
			get { return _unitId; }
		}

		public int level
		{
			get { return _level; }
		}

		public bool enabled
		{
			get { return _enabled; }
		}
    }
}
