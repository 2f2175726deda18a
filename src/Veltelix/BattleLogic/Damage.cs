/*
 * Collects the damage one ability deals as a float per element, together with the caster, the
 * target and a charged flag.
 */
namespace Veltelix.BattleLogic
{
	public class Damage
	{
		public Damage( IUnit caster, IUnit target, AbilityType abilityType )
		{
			Caster = caster;
			Target = target;

			// Charged holds only for a Special ability whose caster's charge is not NotAvailable;
			// with a null caster it stays false.
			if( caster != null )
				Charged = caster.Charge != UnitChargeState.NotAvailable && abilityType == AbilityType.Special;
		}

		public IUnit Caster { get; private set; }
		public IUnit Target { get; private set; }
		public bool Charged { get; private set; }

		/// <summary>
		/// One slot per element, in UnitElementTable.Values order.
		/// </summary>
		private float[] m_elements = new float[UnitElementTable.Values.Length];

		public float Total
		{
			get
			{
				float res = 0f;

				foreach( float value in m_elements )
					res += value;

				return res;
			}
		}

		public int TotalInt
		{
			// Rounds half up for non-negative totals: 3.4 plus 1.2 gives 4.6, reported as 5.
			get { return ( int )( Total + 0.5f ); }
		}

		public float this[UnitElement element]
		{
			get
			{
				int index = UnitElementTable.GetElementIndex( element );

				// Elements with no valid index read as 0, and writes to them are dropped.
				return index >= 0 && index < m_elements.Length ? m_elements[index] : 0f;
			}
			set
			{
				int index = UnitElementTable.GetElementIndex( element );

				if( index >= 0 && index < m_elements.Length )
					m_elements[index] = value;
			}
		}

		/// <summary>
		/// Scales every element, so Total scales by the same factor.
		/// </summary>
		public void Multiply( float value )
		{
			for( int i = 0; i < m_elements.Length; i++ )
				m_elements[i] *= value;
		}
	}
}
