/*
 * Base for timed buffs: it keeps the duration, the ticks left and an active flag. Subclasses
 * supply the effect of each tick, the merge with a newer buff of the same type, and the choice
 * between the two. Tick counts down only while the buff is active, and Update restarts the
 * countdown from the newer buff's duration. Static helpers map buff types to an index and to the
 * UnitCondition used in battle events.
 */
using System;
using UnityEngine;

namespace Veltelix.BattleLogic
{
	public abstract class BuffBase : IBuff
	{
		public abstract BuffType Type { get; }
		public abstract BuffTickType TickType { get; }

		protected abstract void OnTick( IUnit unit );
		protected abstract void OnUpdate( BuffBase other );
		protected abstract Boolean IsCurrentBetter( BuffBase other );

		private Int32 m_duration = 1;
		private Int32 m_ticksLeft = 1;
		private Boolean m_active = true;

		/// <summary>
		/// Enum.GetValues returns values in ascending order of their underlying value, so
		/// GetIndexOf gives a type's place in that order, or -1 if it is absent.
		/// </summary>
		public static BuffType[] Values = ( BuffType[] )Enum.GetValues( typeof( BuffType ) );

		public BuffBase( Int32 duration )
		{
			if( duration < 0 )
			{
				Debug.LogError( String.Format( "BuffBase.Ctor() - Invalid duration = {0}", duration ) );
				duration = 0;
			}

			m_duration = duration;
			m_ticksLeft = duration;
		}

		public Int32 Duration { get { return m_duration; } }
		public Int32 TicksLeft { get { return m_ticksLeft; } }
		public Boolean Active { get { return m_active; } set { m_active = value; } }

		/// <summary>
		/// Returns false when the unit is dead or no ticks are left, and true otherwise. Example:
		/// duration 2 ticks to 1, then to 0, and the third call returns false. A buff built with
		/// duration 0 fails its first tick.
		/// </summary>
		public Boolean Tick( IUnit unit )
		{
			if( unit.IsDead )
			{
				Debug.LogError( "BuffBase.Tick() - Failed because unit is dead" );
				return false;
			}

			// Buffs with tick type None never count down and never report that they have run out.
			if( TickType == BuffTickType.None )
				return true;

			if( m_ticksLeft == 0 )
				return false;

			// An inactive buff keeps its remaining ticks, so pausing it delays its end rather than
			// shortening it.
			if( m_active )
			{
				OnTick( unit );

				--m_ticksLeft;
			}

			return true;
		}

		/// <summary>
		/// Replaces this buff's state with a buff of the same type unless the subclass prefers the
		/// current one. The countdown restarts at the full new duration, not at the other buff's
		/// remaining ticks, and the active flag is kept.
		/// </summary>
		public Boolean Update( BuffBase other )
		{
			if( other.Type != this.Type )
			{
				Debug.LogError( String.Format( "BuffBase.Update() - Invalid buff type {0}. Expected: {1}", other.Type, this.Type ) );
				return false;
			}

			if( IsCurrentBetter( other ) )
				return false;

			m_duration = other.m_duration;
			m_ticksLeft = m_duration;
			OnUpdate( other );

			return true;
		}

		public static Int32 GetIndexOf( BuffType buffType )
		{
			for( Int32 i = 0; i < Values.Length; i++ )
			{
				if( Values[i] == buffType )
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Types without a case throw NotImplementedException.
		/// </summary>
		public static UnitCondition ToCondition( BuffType buffType )
		{
			switch( buffType )
			{
				case BuffType.AbsorbShield: return UnitCondition.Shield;
				case BuffType.HealOverTime: return UnitCondition.Regeneration;
				case BuffType.IncreaseAttack: return UnitCondition.Might;
				case BuffType.Provocation: return UnitCondition.Provocation;
				case BuffType.Reflection: return UnitCondition.Reflection;
				default:
					throw new NotImplementedException( String.Format( "Case for {0} not implemented", buffType ) );
			}
		}
	}
}
