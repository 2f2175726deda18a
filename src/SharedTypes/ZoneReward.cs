/*
 * Stores a reward kind with integer parameters and a rare flag, and Get turns them into the
 * matching UserStats.ZoneReward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;

namespace SharedTypes
{
	[Serializable]
	[ProtoContract]
	public class ZoneReward
	{
		private enum Type
		{
			Unit,
			Ether,
			UnitAndEther
		}

		[SerializeField] [ProtoMember(1)] Type m_type;
		/// <summary>
		/// OverwriteList makes deserialized values replace this default list instead of being
		/// appended to it.
		/// </summary>
		[SerializeField] [ProtoMember(2, OverwriteList = true)] List<int> m_params = new List<int> { -1, 1 };
		[SerializeField] [ProtoMember(3)] bool m_rare;

		public ZoneReward() {}

		/// <summary>
		/// Unit uses params 0 and 1, Ether uses param 0, and UnitAndEther also needs param 2, so it
		/// requires at least three entries; any other type value returns null.
		/// </summary>
		public UserStats.ZoneReward Get()
		{
			switch (m_type)
			{
				case Type.Unit:
					return UserStats.ZoneReward.CreateUnit(m_params[0], m_params[1], m_rare);

				case Type.Ether:
					return UserStats.ZoneReward.CreateEther(m_params[0]);

				case Type.UnitAndEther:
					return UserStats.ZoneReward.CreateUnitAndReward(m_params[0], m_params[1], m_rare, m_params[2]);
			}

			return null;
		}
	}
}
