/*
 * Builds the per-unit result records for one resolved ability effect. It makes one
 * AbilityResultForUnit for each effect target, in the effect's order, and adds one for the caster
 * when no effect targets it, so the caster can always be looked up. Evaluate does this through the
 * public constructor. CreateEmpty leaves the list null, which IsEmpty reports. The records start
 * with zero amounts and empty lists, and the indexer finds the record for a given unit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Veltelix.BattleLogic
{
    public class AbilityResult
    {
        //
        // Fields
        //
        private IUnit m_caster;

        /// <summary>
        /// Null only for results made by CreateEmpty; IsEmpty depends on that.
        /// </summary>
        private List<AbilityResultForUnit> m_resultsForUnits;

        //
        // Constructors
        //
        private AbilityResult (IUnit caster)
        {
            this.m_caster = caster;
        }

        public AbilityResult (AbilityEffect abilityEffect)
        {
            this.m_caster = abilityEffect.Caster;
            // Checks by reference whether any target is the caster, and stops at the first match.
            bool containsCaster = false;
            foreach (AbilityEffectForUnit current in abilityEffect.EffectsForUnits) {
                if (current.Target != this.m_caster) {
                } else {
                    containsCaster = true;
                    break;
                }
            }
            // Capacity is exact: one slot per effect, plus one when the caster must be appended.
            this.m_resultsForUnits = new List<AbilityResultForUnit> (abilityEffect.EffectsForUnits.Count + (containsCaster ? 0 : 1));
            for (int i = 0; i < abilityEffect.EffectsForUnits.Count; i++) {
                // A target that appears in two effects gets two records; the indexer returns the
                // first.
                this.m_resultsForUnits.Add (new AbilityResultForUnit (abilityEffect.EffectsForUnits [i].Target));
            }
            if (!containsCaster) {
                this.m_resultsForUnits.Add (new AbilityResultForUnit (this.m_caster));
            }
            this.EventsArgs = new List<UnitEventArgs> ();
        }

        //
        // Properties
        //
        public List<UnitEventArgs> EventsArgs { get; set; }
        public AbilityResultForUnit this [IUnit unit] {
            get {
                // Linear search by reference; a unit with no record throws ArgumentException.
                foreach (AbilityResultForUnit current in this.m_resultsForUnits) {
                    if (current.Unit == unit) {
                        return current;
                    }
                }
                throw new ArgumentException ();
            }
        }

        public IUnit Caster {
            get {
                return this.m_caster;
            }
        }

        public ReadOnlyCollection<AbilityResultForUnit> ResultsForUnits {
            get {
                return this.m_resultsForUnits.AsReadOnly ();
            }
        }

        //
        // Static Methods
        //
        public static AbilityResult Evaluate (AbilityEffect abilityEffect)
        {
            AbilityResult result = new AbilityResult (abilityEffect);
            return result;
        }

        public static AbilityResult CreateEmpty (IUnit caster)
        {
            return new AbilityResult (caster);
        }

        public bool IsEmpty {
            // The public constructor always allocates the list, so this is true only for
            // CreateEmpty results.
            get { return this.m_resultsForUnits == null; }
        }
    }
}
