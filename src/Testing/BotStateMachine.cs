using System;
using UnityEngine;
using System.Net.Sockets;
using System.Collections.Generic;

namespace Testing
{
	/// <summary>
	/// Maps each BotState to a handler object in place of a switch. Several states can share one
	/// handler instance.
	/// </summary>
	public class BotStateMachine
	{
		private FsmState currentState;
		private FsmState previousState;


		// В этом дикшинари хранятся состояния FSM
		private Dictionary<BotState, FsmState> allStates;

		// Методы для каждого состояния.
		// Вместо switch() {case: }

		private class FsmState
		{
			private BotStateMachine owner;
			private string name = string.Empty;

			public FsmState(BotStateMachine owner, string name)
			{
				this.owner = owner;
				this.name = name;
			}

			public virtual void beforeEnter()
			{
			}

			public virtual void execute()
			{
			}

			public virtual void beforeExit()
			{
			}
		}

		private class BeforeStart : FsmState
		{
			public BeforeStart(BotStateMachine owner, string name) : base(owner, name)
			{
			}
		}

		public BotStateMachine()
		{
		}

		public void initialize()
		{
			// Capacity is sized to the number of BotState names.
			allStates = new Dictionary<BotState, FsmState>(Enum.GetNames(typeof(BotState)).Length);

			var stateBeforeStart = new BeforeStart(this, "BeforeStart");
			// Unauthorized, Authorized and NoLacationData all map to the same BeforeStart
			// instance, so moving between them still runs beforeExit and beforeEnter on that one
			// object.
			allStates.Add(BotState.Unauthorized, stateBeforeStart);
			allStates.Add(BotState.Authorized, stateBeforeStart);
			allStates.Add(BotState.NoLacationData, stateBeforeStart);
		}

		public void execute()
		{
			currentState.execute();
		}

		/// <summary>
		/// Перевод FSM в заданное состояние (enum состояния)
		/// </summary>
		public void changeState(BotState targetState)
		{
			// Only a transition from an existing state runs beforeExit and records previousState;
			// the first change sets the current state. beforeEnter runs on the target either way.
			if (currentState != null)
			{
				currentState.beforeExit();
				previousState = currentState;
			}
			allStates.TryGetValue(targetState, out currentState);
			currentState.beforeEnter();
		}

		private FsmState determineCurrentState()
		{
			FsmState state = null;

			return state;
		}
	}
}
