using System;
using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;

namespace SharedTypes
{
	/// <summary>
	/// A pool of creatures that can drop, each from its lowest level on.
	/// </summary>
	[Serializable]
	[ProtoContract]
	public class UnitDropConfiguration
	{
		[SerializeField] [ProtoMember(1)] private List<UnitDropOption> _enabledUnits = new List<UnitDropOption>();

		public List<UnitDropOption> enabledUnits
		{
			get { return _enabledUnits; }
		}
	}
}
