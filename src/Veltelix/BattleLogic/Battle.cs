/*
 * Event argument types that describe what happens in a battle: start and end, ability use, heals,
 * damage, true damage, conditions added or removed, and parameter changes. Each carries an
 * optional Source, the BattleEventArgs that caused it, so events can form a chain back to their
 * cause. The unit-level types override ToString to print their Source first and then their own
 * line, separated by a newline. Because Source's ToString does the same, the whole chain prints
 * with the earliest cause on top. A static ShowLog switch lets constructors that call
 * OnConstructorDone write their text to the Unity console.
 */
using System;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Veltelix.BattleLogic
{
    public abstract class BattleEventArgs : EventArgs
    {
        /// <summary>
        /// Global switch shared by every event type and read at construction time, so changing it
        /// affects only events built afterwards.
        /// </summary>
        public static bool ShowLog = false;
        /// <summary>
        /// The causing event, or null for a root event; the ToString overrides use it to put the
        /// cause chain in front of their own line.
        /// </summary>
        public BattleEventArgs Source { get; private set; }

        public BattleEventArgs(BattleEventArgs source = null)
        {
            Source = source;
        }

        /// <summary>
        /// Must run at the end of a subclass constructor, after the properties are assigned,
        /// because ToString reads them; BattleEndEventArgs.ToString, for instance, dereferences
        /// Agressor and Defender.
        /// </summary>
        protected void OnConstructorDone()
        {
            if (ShowLog == true)
            {
                Debug.Log(ToString());
            }
        }
    }

    public class BattleStartEventArgs : BattleEventArgs
    {
        public HeroLogic Agressor { get; private set; }
        public HeroLogic Defender { get; private set; }

        public BattleStartEventArgs(BattleEventArgs source, HeroLogic agressor, HeroLogic defender)
            : base(source)
        {
            Agressor    = agressor;
            Defender    = defender;
            // Logs "Battle Start" to the console when ShowLog is set.
            OnConstructorDone();
        }

        public override string ToString()
        {
            return string.Format("Battle Start");
        }
    }

    public class BattleEndEventArgs : BattleEventArgs
    {
        public HeroLogic Agressor { get; private set; }
        public HeroLogic Defender { get; private set; }

        public BattleEndEventArgs(BattleEventArgs source, HeroLogic agressor, HeroLogic defender)
            : base(source)
        {
            Agressor    = agressor;
            Defender    = defender;
            OnConstructorDone();
        }

        /// <summary>
        /// The outcome is read from the heroes' state each time ToString runs, not captured at
        /// construction.
        /// </summary>
        public override string ToString()
        {
            // Agressor alive and defender not gives "Agressor Win"; the reverse gives "Defender
            // Win"; both alive or neither alive falls through to the last return.
            bool agressorHasUnitsAlive = Agressor.HasAliveUnits;
            bool defenderHasUnitsAlive = Defender.HasAliveUnits;
            if (agressorHasUnitsAlive == true && defenderHasUnitsAlive == false)
            {
                return string.Format("Battle End: Agressor Win");
            }
            else if (agressorHasUnitsAlive == false && defenderHasUnitsAlive == true)
            {
                return string.Format("Battle End: Defender Win");
            }
            return string.Format("Battle End: Draft");
        }
    }

    public class AbilityActionUsing : BattleEventArgs
    {
        public IUnit Caster { get; private set; }
        public AbilityType AbilityType { get; private set; }
        public ActionType ActionType { get; private set; }

        public AbilityActionUsing(IUnit caster, AbilityType abilityType, ActionType actionType)
            : base(null)
        {
            Caster      = caster;
            AbilityType = abilityType;
            ActionType = actionType;
        }

        public override string ToString()
        {
            // Reads the caster's unit data name, so Caster must be non-null when this is logged or
            // used as a Source.
            return string.Format("{0} {1} Ability - {2}", Caster.UnitData.Name, AbilityType, ActionType);
        }
    }
    /// <summary>
    /// No ToString override here, so when this is another event's Source the chain shows the
    /// default object text, which is the full type name.
    /// </summary>
    public class AbilityUsing : BattleEventArgs
    {
        public IUnit Caster { get; private set; }
        public AbilityType AbilityType { get; private set; }
        /// <summary>
        /// Target cells are stored exactly as passed in.
        /// </summary>
        public ReadOnlyCollection<ICell> Targets { get; private set; }
        
        public AbilityUsing(IUnit caster, AbilityType abilityType, ReadOnlyCollection<ICell> targets)
            : base(null)
        {
            Caster      = caster;
            AbilityType = abilityType;
            Targets      = targets;
        }
    }

    /// <summary>
    /// Base for events that act from one unit on another; caster and target are stored as given.
    /// </summary>
    public abstract class UnitEventArgs : BattleEventArgs
    {
        public IUnit Caster { get; private set; }
        public IUnit Target { get; private set; }

        public UnitEventArgs(IUnit caster, IUnit target, BattleEventArgs source)
            : base(source)
        {
            Caster  = caster;
            Target  = target;
        }
    }

    public class HealEventArgs : UnitEventArgs
    {
        public int HealthBefore { get; private set; }
        public int HealthAfter { get; private set; }


        public HealEventArgs(IUnit caster, IUnit target, BattleEventArgs source, int healthBefore, int healthAfter)
            : base(caster, target, source)
        {
            HealthBefore    = healthBefore;
            HealthAfter     = healthAfter;
        }

        public override string ToString()
        {
            // Target's unit data name comes first, so Target must be non-null.
            string str = string.Format("{0} Heal: Health {1} -> {2}",
                            Target.UnitData.Name, HealthBefore, HealthAfter);

            // Concatenating Source calls its ToString, which prefixes its own Source, so for A
            // causing B causing this heal the text reads A, then B, then this line.
            if (Source != null)
            {
                str = Source + "\n" + str;
            }
            return str;
        }
    }

    public class DamageEventArgs : UnitEventArgs
    {
        public int Damage { get; private set; }
        public int HealthBefore { get; private set; }
        public int HealthAfter { get; private set; }
        /// <summary>
        /// Derived, not stored: HealthBefore 25 and HealthAfter 0 gives true, while HealthAfter 5
        /// gives false.
        /// </summary>
        public bool Kill
        {
            get
            {
                return HealthAfter == 0;
            }
        }

        public DamageEventArgs(IUnit caster, IUnit target, BattleEventArgs source, int damage,
                               int healthBefore, int healthAfter)
            : base(caster, target, source)
        {
            Damage          = damage;
            HealthBefore    = healthBefore;
            HealthAfter     = healthAfter;
        }
       
        public override string ToString()
        {
            string str = string.Format("{0} Damage {1}: Health {2} -> {3}",
                            Target.UnitData.Name, Damage, HealthBefore, HealthAfter);

            if (Source != null)
            {
                str = Source + "\n" + str;
            }
            return str;
        }
    }

    /// <summary>
    /// Same fields and Kill rule as DamageEventArgs but a separate type, so listeners can tell true
    /// damage apart by type; its text says "True Damage".
    /// </summary>
    public class TrueDamageEventArgs : UnitEventArgs
    {
        public int Damage { get; private set; }
        public int HealthBefore { get; private set; }
        public int HealthAfter { get; private set; }
        public bool Kill
        {
            get
            {
                return HealthAfter == 0;
            }
        }

        public TrueDamageEventArgs(IUnit caster, IUnit target, BattleEventArgs source, int damage,
                               int healthBefore, int healthAfter)
            : base(caster, target, source)
        {
            Damage          = damage;
            HealthBefore    = healthBefore;
            HealthAfter     = healthAfter;
        }
       
        public override string ToString()
        {
            string str = string.Format("{0} True Damage {1}: Health {2} -> {3}",
                            Target.UnitData.Name, Damage, HealthBefore, HealthAfter);

            if (Source != null)
            {
                str = Source + "\n" + str;
            }
            return str;
        }
    }


    /// <summary>
    /// Records one condition placed on Target, with the cause chain in front of it in the text.
    /// </summary>
    public class ConditionAddedEventArgs : UnitEventArgs
    {
        public UnitCondition Condition { get; private set; }

        public ConditionAddedEventArgs(IUnit caster, IUnit target, BattleEventArgs source, UnitCondition condition)
            : base(caster, target, source)
        {
            Condition = condition;
        }

        public override string ToString()
        {
            string str = string.Format("{0} ContionAdded {1}",
                            Target.UnitData.Name, Condition);

            if (Source != null)
            {
                str = Source + "\n" + str;
            }
            return str;
        }
    }

    /// <summary>
    /// Counterpart of ConditionAddedEventArgs for a condition taken off Target.
    /// </summary>
    public class ConditionRemovedEventArgs : UnitEventArgs
    {
        public UnitCondition Condition { get; private set; }

        public ConditionRemovedEventArgs(IUnit caster, IUnit target, BattleEventArgs source, UnitCondition condition)
            : base(caster, target, source)
        {
            Condition = condition;
        }

        public override string ToString()
        {
            string str = string.Format("{0} ContionRemoved {1}",
                            Target.UnitData.Name, Condition);

            if (Source != null)
            {
                str = Source + "\n" + str;
            }
            return str;
        }
    }

    /// <summary>
    /// Stores one UnitParam's value before and after a change; the difference is not computed, e.g.
    /// 10 -&gt; 14 prints as "Changed: 10 -&gt; 14".
    /// </summary>
    public class ParamBonusEventArgs : UnitEventArgs
    {
        public UnitParam Type { get; private set; }
        public int ValueBefore { get; private set; }
        public int ValueAfter { get; private set; }
        
        public ParamBonusEventArgs(IUnit caster, IUnit target, BattleEventArgs source, UnitParam paramType, int valueBefore, int valueAfter)
            : base(caster, target, source)
        {
            Type        = paramType;
            ValueBefore = valueBefore;
            ValueAfter  = valueAfter;
        }

        public override string ToString()
        {
            string str = string.Format("{0} {1} Changed: {2} -> {3}",
                            Target.UnitData.Name, Type, ValueBefore, ValueAfter);

            if (Source != null)
            {
                str = Source + "\n" + str;
            }
            return str;
        }
    }
}
