/*
 * A shield buff that soaks up incoming damage from a pool set when it is built, with a negative
 * pool clamped to zero. OnDamage drains the pool and reports how much it took. A newer shield of
 * the same type always replaces this one, because IsCurrentBetter returns false.
 */
using System;
using UnityEngine;

namespace Veltelix.BattleLogic
{
	public class AbsorbShield : BuffBase
	{
		public AbsorbShield( Int32 value, Int32 duration )
			: base( duration )
		{
			if( value < 0 )
			{
				Debug.LogError( String.Format( "AbsorbShield.Ctor() - Invalid value = {0}", value ) );
				value = 0;
			}

			m_maxValue = value;
			m_value = value;
		}

		public override BuffType Type
		{
			get { return BuffType.AbsorbShield; }
		}

		public override BuffTickType TickType
		{
			get { return BuffTickType.DecisionEnd; }
		}

		private Int32 m_maxValue = 10;
		private Int32 m_value = 10;

		public Int32 Value
		{
			get { return m_value; }
		}

		public Int32 MaxValue
		{
			get { return m_maxValue; }
		}

		protected override void OnTick( IUnit unit )
		{
		}

		protected override void OnUpdate( BuffBase other )
		{
			AbsorbShield current = ( AbsorbShield )other;
			m_maxValue = current.m_maxValue;
			m_value = current.m_value;
		}

		protected override Boolean IsCurrentBetter( BuffBase other )
		{
			return false;
		}

		public void OnDamage( Int32 value, out Int32 absorbed )
		{
			if( Active == false )
			{
				absorbed = 0;
				return;
			}

			if( value < 0 ) throw new ArgumentException();

			// Example: with a pool of 10, a hit of 4 absorbs 4 and leaves 6; a hit of 15 absorbs
			// only 10 and empties the pool.
			if( m_value >= value )
			{
				m_value -= value;
				absorbed = value;
			}
			else
			{
				absorbed = m_value;
				m_value = 0;
			}
		}
	}
}
