/*
 * Carries one heal: the caster, the target, a float amount and a charged flag. The flag holds only
 * for a Special ability whose non-null caster has a charge state other than NotAvailable.
 */
namespace Veltelix.BattleLogic
{
	public class HealInfo
	{
		public HealInfo( IUnit caster, IUnit target, AbilityType abilityType )
		{
			Caster = caster;
			Target = target;

			if( caster != null )
				Charged = caster.Charge != UnitChargeState.NotAvailable && abilityType == AbilityType.Special;
		}

		public IUnit Caster { get; private set; }
		public IUnit Target { get; private set; }
		public bool Charged { get; private set; }

		private float m_value = 0f;

		public float Value
		{
			get { return m_value; }
			set { m_value = value; }
		}

		public int ValueInt
		{
			// Rounds half up for non-negative values: 2.5 gives 3 and 2.4 gives 2. ProcessHeal
			// skips heals whose rounded value is 0 or less.
			get { return ( int )( m_value + 0.5f ); }
		}
	}
}
