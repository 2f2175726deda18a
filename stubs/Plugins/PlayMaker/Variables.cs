// Stand-in for the state-machine plug-in's variables and events (HutongGames.PlayMaker.FsmBool,
// FsmInt, FsmEvent, FsmVariables): named values that a machine's actions share.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    public abstract class NamedVariable
    {
        public string Name;
    }

    public class FsmBool : NamedVariable
    {
        public bool Value;

        public static implicit operator FsmBool(bool value)
        {
            return new FsmBool { Value = value };
        }
    }

    public class FsmInt : NamedVariable
    {
        public int Value;
    }

    /// <summary>An event that moves a machine along the transition of the same name.</summary>
    public class FsmEvent
    {
        /// <summary>Sent by a state once all of its actions have finished.</summary>
        public const string FinishedName = "FINISHED";

        public FsmEvent(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>The variables of one machine, by name.</summary>
    public class FsmVariables
    {
        private readonly Dictionary<string, NamedVariable> m_variables = new Dictionary<string, NamedVariable>();

        public void Add(NamedVariable variable)
        {
            m_variables[variable.Name] = variable;
        }

        /// <summary>Null when the machine has no int variable of that name.</summary>
        public FsmInt GetFsmInt(string name)
        {
            NamedVariable variable;
            m_variables.TryGetValue(name, out variable);
            return variable as FsmInt;
        }

        /// <summary>Null when the machine has no bool variable of that name.</summary>
        public FsmBool GetFsmBool(string name)
        {
            NamedVariable variable;
            m_variables.TryGetValue(name, out variable);
            return variable as FsmBool;
        }
    }
}
