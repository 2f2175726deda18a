// Stand-in for the state-machine plug-in's machine (HutongGames.PlayMaker.Fsm, FsmState,
// FsmStateAction): a machine of states, each with its actions and its transitions by event name.
// Entering a state resets and enters its actions in order; each frame updates the actions that have
// not finished; an event takes the active state's transition of that name (or a global one), exits
// the state and enters the next; a state whose actions have all finished sends FINISHED. An event
// sent from inside an action takes effect as soon as that action returns.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        /// <summary>Sets the action's defaults, as the machine's editor does when it adds one.</summary>
        protected FsmStateAction()
        {
            Reset();
        }

        public Fsm Fsm { get; internal set; }

        public FsmState State { get; internal set; }

        public bool Finished { get; internal set; }

        public virtual void Reset()
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnLateUpdate()
        {
        }

        public virtual void OnExit()
        {
        }

        /// <summary>The editor's check of the action's settings: null when they are sound.</summary>
        public virtual string ErrorCheck()
        {
            return null;
        }

        /// <summary>Ends the action: it gets no more updates in this state.</summary>
        public void Finish()
        {
            Finished = true;
            if (State != null)
                State.ActiveActions.Remove(this);
        }
    }

    public class FsmState
    {
        private readonly Dictionary<string, string> m_transitions = new Dictionary<string, string>();

        public FsmState(string name, params FsmStateAction[] actions)
        {
            Name = name;
            Actions = new List<FsmStateAction>(actions);
            ActiveActions = new List<FsmStateAction>();
            foreach (FsmStateAction action in Actions)
                action.State = this;
        }

        public string Name { get; private set; }

        public List<FsmStateAction> Actions { get; private set; }

        /// <summary>The actions entered and not finished yet.</summary>
        public List<FsmStateAction> ActiveActions { get; private set; }

        /// <summary>The action being entered or updated now.</summary>
        public FsmStateAction ActiveAction { get; internal set; }

        public void AddTransition(string eventName, string toState)
        {
            m_transitions[eventName] = toState;
        }

        internal string GetTransition(string eventName)
        {
            string toState;
            m_transitions.TryGetValue(eventName, out toState);
            return toState;
        }
    }

    public class Fsm
    {
        private readonly Dictionary<string, FsmState> m_states = new Dictionary<string, FsmState>();
        private readonly Dictionary<string, string> m_globalTransitions = new Dictionary<string, string>();
        private bool m_running;
        private FsmState m_pendingState;

        public Fsm()
        {
            Variables = new FsmVariables();
        }

        public FsmVariables Variables { get; private set; }

        public string StartState { get; set; }

        public FsmState ActiveState { get; private set; }

        public bool Started { get; private set; }

        public void AddState(FsmState state)
        {
            m_states[state.Name] = state;
            foreach (FsmStateAction action in state.Actions)
                action.Fsm = this;
        }

        /// <summary>A transition to toState that any state takes on the event.</summary>
        public void AddGlobalTransition(string eventName, string toState)
        {
            m_globalTransitions[eventName] = toState;
        }

        public void Start()
        {
            if (Started)
                return;
            Started = true;
            FsmState start;
            if (StartState != null && m_states.TryGetValue(StartState, out start))
                SwitchState(start);
        }

        public void Stop()
        {
            if (!Started)
                return;
            Started = false;
            ExitState();
            m_pendingState = null;
        }

        public void Event(string eventName)
        {
            if (ActiveState == null || eventName == null)
                return;
            string toState = ActiveState.GetTransition(eventName);
            if (toState == null)
                m_globalTransitions.TryGetValue(eventName, out toState);
            FsmState target;
            if (toState == null || !m_states.TryGetValue(toState, out target))
                return;
            if (m_running)
                m_pendingState = target;
            else
                SwitchState(target);
        }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null)
                Event(fsmEvent.Name);
        }

        public void Update()
        {
            RunActions(action => action.OnUpdate());
        }

        public void LateUpdate()
        {
            RunActions(action => action.OnLateUpdate());
        }

        private void RunActions(System.Action<FsmStateAction> step)
        {
            FsmState state = ActiveState;
            if (state == null)
                return;
            m_running = true;
            foreach (FsmStateAction action in state.ActiveActions.ToArray())
            {
                if (action.Finished)
                    continue;
                state.ActiveAction = action;
                step(action);
                if (m_pendingState != null || ActiveState != state)
                    break;
            }
            state.ActiveAction = null;
            m_running = false;
            AfterActions(state);
        }

        /// <summary>Takes the transition an action asked for, or FINISHED once all actions are done.</summary>
        private void AfterActions(FsmState state)
        {
            if (m_pendingState != null)
            {
                FsmState next = m_pendingState;
                m_pendingState = null;
                SwitchState(next);
            }
            else if (ActiveState == state && state.ActiveActions.Count == 0)
            {
                Event(FsmEvent.FinishedName);
            }
        }

        private void SwitchState(FsmState state)
        {
            ExitState();
            ActiveState = state;
            state.ActiveActions.Clear();
            foreach (FsmStateAction action in state.Actions)
            {
                action.Finished = false;
                state.ActiveActions.Add(action);
            }
            m_running = true;
            foreach (FsmStateAction action in state.Actions)
            {
                state.ActiveAction = action;
                action.OnEnter();
                if (m_pendingState != null || !Started)
                    break;
            }
            state.ActiveAction = null;
            m_running = false;
            AfterActions(state);
        }

        private void ExitState()
        {
            FsmState state = ActiveState;
            if (state == null)
                return;
            m_running = true;
            foreach (FsmStateAction action in state.Actions)
                action.OnExit();
            m_running = false;
            state.ActiveActions.Clear();
            ActiveState = null;
        }
    }
}
