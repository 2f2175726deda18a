/*
 * Runs one mission logic entry at run time. The constructor copies the trigger and action wrappers
 * from a LogicData template. The instance then moves from None to Active through Activate. While
 * Active, OnEvent feeds events into each trigger, and UpdateState switches to Completed and runs
 * every completion action once all triggers report completed. The three Spark-tagged fields hold
 * its whole state.
 */
using UnityEngine;
using Logic;
using System.Collections.Generic;

namespace Ether
{
    public class LogicInstance
    {
        public enum State
        {
            None,
            Active,
            Completed
        }

        /// <summary>
        /// Copies each wrapper with GetCopy, so trigger progress written into this instance never
        /// changes the byte arrays held by the template.
        /// </summary>
        public LogicInstance(LogicData logicData)
        {
            m_state = State.None;
            m_triggers = new List<TriggerWrapper>();
            foreach (var t in logicData.Triggers)
            {
                m_triggers.Add(t.GetCopy());
            }
            m_actionsOnComplete = new List<ActionWrapper>();
            foreach (var a in logicData.ActionsOnComplete)
            {
                m_actionsOnComplete.Add(a.GetCopy());
            }
        }

        /// <summary>
        /// Leaves m_state at None and both lists null.
        /// </summary>
        public LogicInstance()
        {

        }

        public State LState
        {
            get { return m_state; }
        }

        public void UpdateState()
        {
            switch (m_state)
            {
                case State.Active:
                    bool completed = true;
                    // Ands together isCompleted of the triggers in list order and stops at the
                    // first false one. With no triggers, completed stays true, so an Active
                    // instance with an empty list completes on its first UpdateState.
                    for (int i = 0; i < m_triggers.Count && completed != false; completed &= m_triggers[i].Trigger.isCompleted, ++i) ;
                    if (completed)
                    {
                        m_state = State.Completed;
                        // Reached only on the step from Active to Completed, so each action runs
                        // at most once per instance.
                        foreach (var action in m_actionsOnComplete)
                        {
                            action.Action.process();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only a None instance becomes Active; Active and Completed ones are left unchanged, so a
        /// finished logic is not restarted here.
        /// </summary>
        public void Activate()
        {
            if (m_state == State.None)
            {
                m_state = State.Active;
            }
        }

        public void OnEvent(EventObjectBase evt)
        {
            if (m_state == State.Active)
            {
                TriggerWrapper to_modify;
                foreach (var t in m_triggers)
                {
                    to_modify = t;
                    // Trigger deserializes a new object on each read, so the event is applied to
                    // that copy. Assigning it back two lines below re-serializes it; without that
                    // write-back the progress would be lost.
                    var trigger = to_modify.Trigger;
                    trigger.onEvent(evt); 
                    to_modify.Trigger = trigger;
                }
            }
        }

        /// <summary>
        /// These Spark tags are the data Spark stores for an instance, including each trigger's
        /// progress inside its wrapper bytes.
        /// </summary>
        [Spark.Member(1)]
        private State m_state;

        [Spark.Member(2)]
        private List<TriggerWrapper> m_triggers;

        [Spark.Member(3)]
        private List<ActionWrapper> m_actionsOnComplete;
    }
}
