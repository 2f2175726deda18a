/*
 * Applies one ability's effects to units and cells in a fixed order of steps, and collects a flat
 * list of event args. Those events are then raised through the static UnitEvent and, if enabled,
 * logged. Each step walks the effect's per-unit or per-cell entries, skips dead targets and
 * changes units through IUnit. It also records totals and events on the AbilityResult entry for
 * each target. Within a step, one action event is created lazily and shared as the parent of every
 * event that step produces. All state is static, so UnitEvent subscribers and ShowLog apply to
 * every call.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Veltelix.BattleLogic
{
	public static class BattleCalculator
	{
		public static bool ShowLog { get; set; }

		public static EventHandler<UnitEventArgs> UnitEvent;

		/// <summary>
		/// The order of steps matters because each step checks IsDead on the current state. A
		/// target killed by Damage or TrueDamage gets no heal, conditions or bonuses, and
		/// ProcessKill skips it. Condition removals run before additions, and glyph marks are set
		/// before glyphs are removed.
		/// </summary>
		public static AbilityResult ApplyAbilityEffect( AbilityEffect abilityEffect )
		{
			AbilityResult abilityResult = new AbilityResult( abilityEffect );

			List<UnitEventArgs> eventsArgs = new List<UnitEventArgs>();

			try
			{
				ProcessDamage( abilityEffect, abilityResult, eventsArgs );
				ProcessTrueDamage( abilityEffect, abilityResult, eventsArgs );
				ProcessHeal( abilityEffect, abilityResult, eventsArgs );
				ProcessConditionRemoving( abilityEffect, abilityResult, eventsArgs );
				ProcessConditionAddition( abilityEffect, abilityResult, eventsArgs );
				ProcessHealthBonus( abilityEffect, abilityResult, eventsArgs );
				ProcessAttackBonus( abilityEffect, abilityResult, eventsArgs );
				ProcessKill( abilityEffect, abilityResult, eventsArgs );
				ProcessGlyphMarkAddition( abilityEffect, abilityResult, eventsArgs );
				ProcessGlyphRemoving( abilityEffect, abilityResult, eventsArgs );

				// Events are raised only after every step has finished, so subscribers never see a
				// partly applied ability; the sender is always null.
				foreach( UnitEventArgs e in eventsArgs )
				{
					if( UnitEvent != null ) UnitEvent( null, e );
					if( ShowLog ) Debug.Log( e.ToString() );
				}
			}
			catch( Exception ex )
			{
				Debug.LogException( ex );

				foreach( UnitEventArgs e in eventsArgs )
					Debug.Log( e.ToString() );
			}

			// This runs even after a failed step. A Special ability moves an Available caster to
			// Actived; other charge states are left alone.
			if( abilityEffect.Type == AbilityType.Special && abilityEffect.Caster.Charge == UnitChargeState.Available )
				abilityEffect.Caster.Charge = UnitChargeState.Actived;

			abilityResult.EventsArgs = eventsArgs;
			return abilityResult;
		}

		/// <summary>
		/// Sets the target's AttackBonus rather than adding to it. The event records Attack before
		/// and after, so it shows whatever Attack the setter produces.
		/// </summary>
		private static void ProcessAttackBonus( AbilityEffect abilityEffect, AbilityResult abilityResult, List<UnitEventArgs> eventsArgs )
		{
			IUnit unitCaster = abilityEffect.Caster;
			BattleEventArgs actionEventArgs = null;

			foreach( AbilityEffectForUnit effectForUnit in abilityEffect.EffectsForUnits )
			{
				IUnit unitTarget = effectForUnit.Target;

				if( effectForUnit.AttackBonus <= 0f ) continue;
				if( unitTarget.IsDead ) continue;

				int beforeValue = unitTarget.Attack;

				// Rounds half up: a bonus of 2.5 becomes 3, and 2.4 becomes 2.
				unitTarget.AttackBonus = ( int )( effectForUnit.AttackBonus + 0.5f );

				if( actionEventArgs == null ) actionEventArgs = new AbilityActionUsing( unitCaster, abilityEffect.Type, ActionType.AttackBonus );

				eventsArgs.Add( new ParamBonusEventArgs( unitCaster, unitTarget, actionEventArgs, UnitParam.Attack, beforeValue, unitTarget.Attack ) );
			}
		}

		/// <summary>
		/// Adds each debuff and then each buff to the target's StatusManager. Each status emits one
		/// ConditionAdded event, both in the flat list and in the target's result entry.
		/// ToCondition throws for a type it has no case for, which aborts the rest of the ability
		/// in ApplyAbilityEffect.
		/// </summary>
		private static void ProcessConditionAddition( AbilityEffect abilityEffect, AbilityResult abilityResult, List<UnitEventArgs> eventsArgs )
		{
			IUnit unitCaster = abilityEffect.Caster;
			BattleEventArgs actionEventArgs = null;

			foreach( AbilityEffectForUnit effectForUnit in abilityEffect.EffectsForUnits )
			{
				IUnit unitTarget = effectForUnit.Target;

				if( unitTarget.IsDead ) continue;

				foreach( IDebuff debuff in effectForUnit.AddedDebuffs )
				{
					unitTarget.StatusManager.Add( debuff );

					if( actionEventArgs == null ) actionEventArgs = new AbilityActionUsing( unitCaster, abilityEffect.Type, ActionType.ConditionAdd );

					var e = new ConditionAddedEventArgs( unitCaster, unitTarget, actionEventArgs, DebuffBase.ToCondition( debuff.Type ) );
					eventsArgs.Add( e );

					abilityResult[unitTarget].ConditionsAdded.Add( DebuffBase.ToCondition( debuff.Type ) );
					abilityResult[unitTarget].EventsArgs.Add( e );
				}

				foreach( IBuff buff in effectForUnit.AddedBuffs )
				{
					unitTarget.StatusManager.Add( buff );

					if( actionEventArgs == null ) actionEventArgs = new AbilityActionUsing( unitCaster, abilityEffect.Type, ActionType.ConditionAdd );

					var e = new ConditionAddedEventArgs( unitCaster, unitTarget, actionEventArgs, BuffBase.ToCondition( buff.Type ) );
					eventsArgs.Add( e );

					abilityResult[unitTarget].ConditionsAdded.Add( BuffBase.ToCondition( buff.Type ) );
					abilityResult[unitTarget].EventsArgs.Add( e );
				}
			}
		}

		/// <summary>
		/// Removes statuses by type and records an event for every listed type; nothing here checks
		/// whether the target actually had that status.
		/// </summary>
		private static void ProcessConditionRemoving( AbilityEffect abilityEffect, AbilityResult abilityResult, List<UnitEventArgs> eventsArgs )
		{
			IUnit unitCaster = abilityEffect.Caster;
			BattleEventArgs actionEventArgs = null;

			foreach( AbilityEffectForUnit effectForUnit in abilityEffect.EffectsForUnits )
			{
				IUnit unitTarget = effectForUnit.Target;

				if( unitTarget.IsDead ) continue;

				foreach( DebuffType debuffType in effectForUnit.RemovedDebuffs )
				{
					unitTarget.StatusManager.Remove( debuffType );

					if( actionEventArgs == null ) actionEventArgs = new AbilityActionUsing( unitCaster, abilityEffect.Type, ActionType.ConditionRemove );

					var e = new ConditionRemovedEventArgs( unitCaster, unitTarget, actionEventArgs, DebuffBase.ToCondition( debuffType ) );
					eventsArgs.Add( e );

					abilityResult[unitTarget].ConditionsRemoved.Add( DebuffBase.ToCondition( debuffType ) );
					abilityResult[unitTarget].EventsArgs.Add( e );
				}

				foreach( BuffType buffType in effectForUnit.RemovedBuffs )
				{
					unitTarget.StatusManager.Remove( buffType );

					if( actionEventArgs == null ) actionEventArgs = new AbilityActionUsing( unitCaster, abilityEffect.Type, ActionType.ConditionRemove );

					var e = new ConditionRemovedEventArgs( unitCaster, unitTarget, actionEventArgs, BuffBase.ToCondition( buffType ) );
					eventsArgs.Add( e );

					abilityResult[unitTarget].ConditionsRemoved.Add( BuffBase.ToCondition( buffType ) );
					abilityResult[unitTarget].EventsArgs.Add( e );
				}
			}
		}

		/// <summary>
		/// Skips entries with no damage or with a total that rounds to zero or less. The value
		/// returned by IUnit.Damage goes into the event and is also summed into DamageReceived.
		/// </summary>
		private static void ProcessDamage( AbilityEffect abilityEffect, AbilityResult abilityResult, List<UnitEventArgs> eventsArgs )
		{
			IUnit unitCaster = abilityEffect.Caster;
			BattleEventArgs actionEventArgs = null;

			foreach( AbilityEffectForUnit effectForUnit in abilityEffect.EffectsForUnits )
			{
				if( effectForUnit.Damage == null || effectForUnit.Damage.TotalInt <= 0 ) continue;

				IUnit unitTarget = effectForUnit.Target;

				if( unitTarget.IsDead ) continue;

				int beforeValue = unitTarget.Health;

				int processedDamage = unitTarget.Damage( effectForUnit.Damage );

				if( actionEventArgs == null ) actionEventArgs = new AbilityActionUsing( unitCaster, abilityEffect.Type, ActionType.Damage );

				DamageEventArgs e = new DamageEventArgs( unitCaster, unitTarget, actionEventArgs, processedDamage, beforeValue, unitTarget.Health );

				eventsArgs.Add( e );

				// A kill outranks wounding. Wounded means crossing from above half of MaxHealth to
				// below half, using integer division: with MaxHealth 100 the mark is 50, so 60 to
				// 40 counts but 60 to 50 does not.
				if( unitTarget.IsDead )
					eventsArgs.Add( new KillEventArgs( unitCaster, unitTarget, e ) );
				else if( beforeValue > unitTarget.MaxHealth / 2 && unitTarget.Health < unitTarget.MaxHealth / 2 )
					eventsArgs.Add( new WoundedEventArgs( unitCaster, unitTarget, e ) );

				abilityResult[unitTarget].DamageReceived += processedDamage;

				// The result entry gets its own kill or wounded event, parented on the action
				// event, while the copy in the flat list is parented on the damage event.
				if( unitTarget.IsDead )
					abilityResult[unitTarget].EventsArgs.Add( new KillEventArgs( unitCaster, unitTarget, actionEventArgs ) );
				else if( beforeValue > unitTarget.MaxHealth / 2 && unitTarget.Health < unitTarget.MaxHealth / 2 )
					abilityResult[unitTarget].EventsArgs.Add( new WoundedEventArgs( unitCaster, unitTarget, actionEventArgs ) );
			}
		}

		/// <summary>
		/// Cells are not changed here. Every race of every cell entry is passed, in list order, to
		/// the caster's SetNextGlyph, and no events are produced.
		/// </summary>
		private static void ProcessGlyphMarkAddition( AbilityEffect abilityEffect, AbilityResult abilityResult, List<UnitEventArgs> eventsArgs )
		{
			IUnit unitCaster = abilityEffect.Caster;

			foreach( AbilityEffectForCell effectForCell in abilityEffect.EffectsForCells )
			{
				foreach( UnitRace race in effectForCell.AddedGlyphMarks )
				{
					unitCaster.SetNextGlyph( race );
				}
			}
		}

		private static void ProcessGlyphRemoving( AbilityEffect abilityEffect, AbilityResult abilityResult, List<UnitEventArgs> eventsArgs )
		{
			foreach( AbilityEffectForCell effectForCell in abilityEffect.EffectsForCells )
			{
				ICell targetCell = effectForCell.Target;

				foreach( UnitRace race in effectForCell.RemovedGlyphs )
				{
					// The destroy effect is shown before RemoveGlyph because CellLogic.RemoveGlyph
					// disposes the glyph and clears it. After a removal HasGlyph is false, so
					// later races in the list match nothing.
					if( targetCell.HasGlyph && targetCell.Glyph.Race == race )
					{
						targetCell.Glyph.View.ShowDestroyEffect();
						targetCell.RemoveGlyph();
					}
				}
			}
		}

		/// <summary>
		/// Skips heals that round to zero or less. The event carries Health before and after, and
		/// the value Heal returns is summed into HealReceived; no per-target events are added for
		/// heals.
		/// </summary>
		private static void ProcessHeal( AbilityEffect abilityEffect, AbilityResult abilityResult, List<UnitEventArgs> eventsArgs )
		{
			IUnit unitCaster = abilityEffect.Caster;
			BattleEventArgs actionEventArgs = null;

			foreach( AbilityEffectForUnit effectForUnit in abilityEffect.EffectsForUnits )
			{
				if( effectForUnit.Heal == null || effectForUnit.Heal.ValueInt <= 0 ) continue;

				IUnit unitTarget = effectForUnit.Target;

				if( unitTarget.IsDead ) continue;

				int beforeValue = unitTarget.Health;

				int processedHeal = unitTarget.Heal( effectForUnit.Heal );

				if( actionEventArgs == null ) actionEventArgs = new AbilityActionUsing( unitCaster, abilityEffect.Type, ActionType.Heal );

				eventsArgs.Add( new HealEventArgs( unitCaster, unitTarget, actionEventArgs, beforeValue, unitTarget.Health ) );

				abilityResult[unitTarget].HealReceived += processedHeal;
			}
		}

		/// <summary>
		/// Sets MaxHealthBonus and records two events: the MaxHealth change, and a Health change
		/// parented on it. Health is captured before and after the setter, so any change to current
		/// health shows up in its own event.
		/// </summary>
		private static void ProcessHealthBonus( AbilityEffect abilityEffect, AbilityResult abilityResult, List<UnitEventArgs> eventsArgs )
		{
			IUnit unitCaster = abilityEffect.Caster;
			BattleEventArgs actionEventArgs = null;

			foreach( AbilityEffectForUnit effectForUnit in abilityEffect.EffectsForUnits )
			{
				IUnit unitTarget = effectForUnit.Target;

				if( effectForUnit.HealthBonus <= 0f ) continue;
				if( unitTarget.IsDead ) continue;

				int beforeValue = unitTarget.Health;
				int beforeMaxValue = unitTarget.MaxHealth;

				unitTarget.MaxHealthBonus = ( int )( effectForUnit.HealthBonus + 0.5f );

				if( actionEventArgs == null ) actionEventArgs = new AbilityActionUsing( unitCaster, abilityEffect.Type, ActionType.HealthBonus );

				ParamBonusEventArgs e;
				eventsArgs.Add( e = new ParamBonusEventArgs( unitCaster, unitTarget, actionEventArgs, UnitParam.MaxHealth, beforeMaxValue, unitTarget.MaxHealth ) );
				eventsArgs.Add( new ParamBonusEventArgs( unitCaster, unitTarget, e, UnitParam.Health, beforeValue, unitTarget.Health ) );
			}
		}

		/// <summary>
		/// Kills by dealing Normal damage equal to Health plus the status manager's Absorb, so an
		/// absorb pool cannot leave the target alive. The Damage object names the caster as its own
		/// target and takes the ability type, so it can be marked Charged.
		/// </summary>
		private static void ProcessKill( AbilityEffect abilityEffect, AbilityResult abilityResult, List<UnitEventArgs> eventsArgs )
		{
			IUnit unitCaster = abilityEffect.Caster;
			BattleEventArgs actionEventArgs = null;

			foreach( AbilityEffectForUnit effectForUnit in abilityEffect.EffectsForUnits )
			{
				if( effectForUnit.Kill == false ) continue;

				IUnit unitTarget = effectForUnit.Target;

				if( unitTarget.IsDead ) continue;

				Damage damage = new Damage( unitCaster, unitCaster, abilityEffect.Type );
				damage[UnitElement.Normal] = unitTarget.Health + unitTarget.StatusManager.Absorb;
				unitTarget.Damage( damage );

				// If the target survives anyway, ApplyAbilityEffect catches this exception, and
				// the glyph steps that follow are skipped.
				if( unitTarget.IsDead == false ) throw new ArgumentException( "Process kill failed" );

				if( actionEventArgs == null ) actionEventArgs = new AbilityActionUsing( unitCaster, abilityEffect.Type, ActionType.Kill );

				eventsArgs.Add( new KillEventArgs( unitCaster, unitTarget, actionEventArgs ) );
			}
		}

		/// <summary>
		/// Follows the same flow as ProcessDamage, using TrueDamage and summing into
		/// TrueDamageReceived. Kill and wounded events go only to the flat list, not to the
		/// target's result entry.
		/// </summary>
		private static void ProcessTrueDamage( AbilityEffect abilityEffect, AbilityResult abilityResult, List<UnitEventArgs> eventsArgs )
		{
			IUnit unitCaster = abilityEffect.Caster;
			BattleEventArgs actionEventArgs = null;

			foreach( AbilityEffectForUnit effectForUnit in abilityEffect.EffectsForUnits )
			{
				if( effectForUnit.TrueDamage == null || effectForUnit.TrueDamage.TotalInt <= 0 ) continue;

				IUnit unitTarget = effectForUnit.Target;

				if( unitTarget.IsDead ) continue;

				int beforeValue = unitTarget.Health;

				int processedDamage = unitTarget.Damage( effectForUnit.TrueDamage );

				if( actionEventArgs == null ) actionEventArgs = new AbilityActionUsing( unitCaster, abilityEffect.Type, ActionType.TrueDamage );

				TrueDamageEventArgs e = new TrueDamageEventArgs( unitCaster, unitTarget, actionEventArgs, processedDamage, beforeValue, unitTarget.Health );

				eventsArgs.Add( e );

				if( unitTarget.IsDead )
					eventsArgs.Add( new KillEventArgs( unitCaster, unitTarget, e ) );
				else if( beforeValue > unitTarget.MaxHealth / 2 && unitTarget.Health < unitTarget.MaxHealth / 2 )
					eventsArgs.Add( new WoundedEventArgs( unitCaster, unitTarget, e ) );

				abilityResult[unitTarget].TrueDamageReceived += processedDamage;
			}
		}
	}
}
