/*
 * Holds what one unit received from one ability: damage, true damage and heal amounts, which stay
 * zero until set, plus lists of conditions added and removed and of unit events.
 */
using System.Collections.Generic;

namespace Veltelix.BattleLogic
{
    public class AbilityResultForUnit
    {
        //
        // Fields
        //
        private IUnit m_unit;

        public AbilityResultForUnit (IUnit unit)
        {
            this.m_unit = unit;
            // The lists are created here and their setters are private, so they are never null and
            // callers fill them in place.
            this.ConditionsAdded = new List<UnitCondition> ();
            this.ConditionsRemoved = new List<UnitCondition> ();
            this.EventsArgs = new List<UnitEventArgs> ();
        }

        //
        // Properties
        //
        public IUnit Unit {
            get {
                return this.m_unit;
            }
        }

        public float DamageReceived { get; set; }

        public float TrueDamageReceived { get; set; }

        public float HealReceived { get; set; }

        public List<UnitCondition> ConditionsAdded { get; private set; }

        public List<UnitCondition> ConditionsRemoved { get; private set; }

        public List<UnitEventArgs> EventsArgs { get; private set; }
    }
}
