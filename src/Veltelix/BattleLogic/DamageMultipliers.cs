/*
 * Holds a damage bonus for each race as whole percents, clamped to 0..1000 on construction, and
 * turns the bonus that matches a unit's race into a multiplier. Set copies another instance's
 * values, or zeroes them when given null; Clone makes an independent copy.
 */
using UnityEngine;

namespace Veltelix.BattleLogic
{
	public class DamageMultipliers
	{
		private const int MaxValue = 1000;
		private const int MinValue = 0;

		public DamageMultipliers(int chaotPercents, int kinetPercents, int vitalPercents)
		{
			ChaotPercents = Clamp(chaotPercents);
			KinetPercents = Clamp(kinetPercents);
			VitalPercents = Clamp(vitalPercents);
		}

		public int ChaotPercents { get; private set; }
		public int KinetPercents { get; private set; }
		public int VitalPercents { get; private set; }

		public static DamageMultipliers Default
		{
			get { return new DamageMultipliers(0, 0, 0); }
		}

		/// <summary>
		/// The multiplier is 1 plus percent / 100: a KinetPercents of 50 gives 1.5 for a Kinet
		/// unit. A null unit, missing unit data or any other race gives 1.
		/// </summary>
		public float Get(IUnit unit)
		{
			if (unit == null || unit.UnitData == null)
				return 1f;

			switch (unit.UnitData.Race)
			{
				case UnitRace.Chaot:
					return (1f + (((float)ChaotPercents) / 100f));

				case UnitRace.Kinet:
					return (1f + (((float)KinetPercents) / 100f));

				case UnitRace.Vital:
					return (1f + (((float)VitalPercents) / 100f));

				default:
					return 1f;
			}
		}

		/// <summary>
		/// Values are copied as they stand rather than through the constructor's clamp.
		/// </summary>
		public void Set(DamageMultipliers damageMultipliers)
		{
			if (damageMultipliers == null)
			{
				ChaotPercents = 0;
				VitalPercents = 0;
				KinetPercents = 0;
			}
			else
			{
				ChaotPercents = damageMultipliers.ChaotPercents;
				KinetPercents = damageMultipliers.KinetPercents;
				VitalPercents = damageMultipliers.VitalPercents;
			}
		}

		public DamageMultipliers Clone()
		{
			return new DamageMultipliers(ChaotPercents, KinetPercents, VitalPercents);
		}

		/// <summary>
		/// Negatives become 0 and anything above MaxValue is capped, so 1500 becomes 1000.
		/// </summary>
		private int Clamp(int value)
		{
			if (value < 0)
				value = 0;
			if (value > MaxValue)
				value = MaxValue;
			return value;
		}
	}
}
