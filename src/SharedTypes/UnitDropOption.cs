/*
 * Pairs a unit id with a minimum level, which can be shifted and clamped to the unit's level range
 * taken from UnitData.
 */
using System;
using UnityEngine;
using ProtoBuf;

namespace SharedTypes
{
	/// <summary>
	/// SkipConstructor means deserialized instances bypass constructors and field initializers, so
	/// _enabled is true only when the stream carries it.
	/// </summary>
	[Serializable]
	[ProtoContract(SkipConstructor = true)]
	public class UnitDropOption
	{
		[SerializeField] [ProtoMember(1)] private int _unitId;
		[SerializeField] [ProtoMember(2)] private int _levelRangeMin;
		[SerializeField] [ProtoMember(3)] private bool _enabled = true;

		public UnitDropOption ()
		{}

		public UnitDropOption(int unitId, int levelRangeMin)
		{
			_unitId = unitId;
			_levelRangeMin = levelRangeMin;
		}

		public int unitId
		{
			get { return _unitId; }
		}

		public bool enabled
		{
			get { return _enabled; }
		}

		/// <summary>
		/// Adds shift to the minimum level without bounds checks and always reports true; validate
		/// can clamp it afterwards.
		/// </summary>
		public bool shiftRange(int shift)
		{
			_levelRangeMin += shift;
			return true;
		}

		/// <summary>
		/// Clamps the minimum level into the unit's [InitialLevel, MaxLevel] range; for example,
		/// with range 1 to 10, a minimum of 15 becomes 10.
		/// </summary>
		public void validate()
		{
			if (!UnitData.Exist(unitId))
			{
				_unitId = -1;
				_levelRangeMin = 0;
			}

			var unitData = UnitData.Get(unitId);
			_levelRangeMin = Math.Max(_levelRangeMin, unitData.InitialLevel);
			_levelRangeMin = Math.Min(unitData.MaxLevel, _levelRangeMin);
		}
	}
}
