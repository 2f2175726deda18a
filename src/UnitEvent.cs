/*
 * Defines the battle event objects raised for a unit: spawn, wounded, death, condition added or
 * removed, and auto or special ability use. Each one reports its matching UnitEventType and a
 * single int Param. Spawn's Param is 0, the condition events use the condition's enum value, and
 * the rest use the side's enum value. Events that have targets keep them as a list of cells. Their
 * single-cell constructors wrap the cell in a new one-element list. The list constructors keep the
 * caller's list itself, so later changes to that list show through Targets.
 */
using System.Collections.Generic;
using Veltelix.Battle;
using Veltelix.BattleLogic;

public abstract class UnitEvent
{
    /// <summary>
    /// Param for events that carry no data, which is only Spawn.
    /// </summary>
    private const int DefaultParam = 0;

    /// <summary>
    /// The kind of event, which consumers can use to pick how to read Param.
    /// </summary>
    public abstract UnitEventType   Type { get; }
    public abstract int             Param { get; }

    public class Spawn : IUnitEvent
    {
        public UnitEventType Type
        {
			get { return Veltelix.Battle.UnitEventType.Spawn; }
        }

        public int Param
        {
            get { return DefaultParam; }
        }
    }
	
    /// <summary>
    /// Param holds the side as an int; Side returns the same value still typed.
    /// </summary>
    public class Wounded : IUnitEvent
    {
        private UnitEventSide m_side;
        
        public Wounded(UnitEventSide side)
        {
            m_side = side;
        }
        
        public UnitEventType Type
        {
            get { return Veltelix.Battle.UnitEventType.Wounded; }
        }
        
        public int Param
        {
            get { return (int)m_side; }
        }
        
        public UnitEventSide Side { get { return m_side; } }
    }
	
    public class Death : IUnitEvent
    {
        private UnitEventSide m_side;
        private List<ICell>   m_targets;
        
        public Death(UnitEventSide side, ICell target)
        {
            m_side = side;
            // A single target is wrapped in a list so that Death exposes Targets in the same shape
            // as the ability events.
            m_targets = new List<ICell> { target };
        }
        
        public UnitEventType Type
        {
            get { return Veltelix.Battle.UnitEventType.Death; }
        }
        
        public int Param
        {
            get { return (int)m_side; }
        }
        
        public UnitEventSide Side { get { return m_side; } }
        public List<ICell> Targets { get { return m_targets; } }
    }
	
    public class AddCondition : IUnitEvent
    {
        private UnitCondition m_condition;
        
        public AddCondition(UnitCondition condition)
        {
            m_condition = condition;
        }
        
        public UnitEventType Type
        {
            get { return Veltelix.Battle.UnitEventType.AddCondition; }
        }
        
        public int Param
        {
            // The condition enum is cast to int; RemoveCondition encodes its condition the same
            // way, and a consumer can cast it back.
            get { return (int)m_condition; }
        }
        
        public UnitCondition Condition { get { return m_condition; } }
    }

    public class RemoveCondition : IUnitEvent
    {
        private UnitCondition m_condition;
        
        public RemoveCondition(UnitCondition condition)
        {
            m_condition = condition;
        }
        
        public UnitEventType Type
        {
            get { return Veltelix.Battle.UnitEventType.RemoveCondition; }
        }
        
        public int Param
        {
            get { return (int)m_condition; }
        }
        
        public UnitCondition Condition { get { return m_condition; } }
    }
	
    public class AutoAbility : IUnitEvent
    {
        private UnitEventSide m_side;
        private List<ICell>   m_targets;

        public AutoAbility(UnitEventSide side, List<ICell> targets)
        {
            m_side    = side;
            // The reference is stored as is, with no copy and no null check.
            m_targets = targets;
        }

		public AutoAbility(UnitEventSide side, ICell target)
        {
            m_side = side;
            // The one-cell overload builds a fresh list, so the caller shares no list with the
            // event.
            m_targets = new List<ICell> { target };
        }

        public UnitEventType Type
        {
            get { return Veltelix.Battle.UnitEventType.AutoAbility; }
        }

        public int Param
        {
            // For abilities, Param carries only the side; the targets are available only through
            // Targets.
            get { return (int)m_side; }
        }
        
        public UnitEventSide Side { get { return m_side; } }
        
        public List<ICell> Targets { get { return m_targets; } }
    }

    public class SpecialAbility : IUnitEvent
    {
        private UnitEventSide m_side;
        private List<ICell>   m_targets;

        public SpecialAbility(UnitEventSide side, List<ICell> targets)
        {
            m_side    = side;
            m_targets = targets;
        }

		public SpecialAbility(UnitEventSide side, ICell target)
        {
            m_side = side;
            m_targets = new List<ICell> { target };
        }

        public UnitEventType Type
        {
            get { return Veltelix.Battle.UnitEventType.SpecialAbility; }
        }

        public int Param
        {
            get { return (int)m_side; }
        }
        
        public UnitEventSide Side { get { return m_side; } }
        
        public List<ICell> Targets { get { return m_targets; } }
    }
}
