/*
 * Defines the trigger classes that LogicInstance feeds events into. TriggerBase holds only the
 * completed flag, which has Spark tag 1 so it survives the serialize round trip TriggerWrapper
 * makes on every update. Subclasses decide in onEvent when to set it.
 */
using UnityEngine;
using Ether.Events;
using Ether;

namespace Logic
{
    public class TriggerBase
    {
        [Spark.Member(1)]
        protected bool m_completed = false;
        public bool isCompleted
        {
            get { return m_completed; }
            protected set { m_completed = value; }
        }
        public virtual void onEvent(EventObjectBase evt) { }
    }

    /// <summary>
    /// Completes on the first event whose runtime type is T or derives from it, and then stays
    /// completed; other events are ignored.
    /// </summary>
    public class TriggeredByEvent<T> : TriggerBase where T : EventObjectBase
    {
        public override void onEvent(EventObjectBase evt)
        {
            if (evt is T)
            {
                isCompleted = true;
            }
            
        }
    }

    public class BattleBriefingDeckTrigger : TriggerBase
    {

        public override void onEvent(EventObjectBase evt)
        {

        }

        Veltelix.BattleLogic.UnitPos m_pos;
    }

    public class BattleFightPhaseAutoTrigger : TriggerBase
    {
        [Spark.Member(100)]
        int m_turnNumber;
    }
}
