using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// Commands to run later, on the logic's frame: each is a handler with its sender and data and
    /// the seconds to wait; Update counts them down and runs those that are due, in the order they
    /// were posted.
    /// </summary>
    public class CommandManager
    {
        private class Command
        {
            public CommandHandler handler;
            public object sender;
            public object data;
            public double delay;
        }

        private static CommandManager s_singleton;

        private readonly List<Command> _commands = new List<Command>();

        public static CommandManager Singleton
        {
            get
            {
                if (s_singleton == null) s_singleton = new CommandManager();
                return s_singleton;
            }
        }

        public void Post(CommandHandler handler, object sender, object data, double delay = 0)
        {
            _commands.Add(new Command { handler = handler, sender = sender, data = data, delay = delay });
        }

        public void Update(double deltaTime)
        {
            var due = new List<Command>();
            foreach (var command in _commands)
            {
                command.delay -= deltaTime;
                if (command.delay <= 0) due.Add(command);
            }
            foreach (var command in due)
            {
                _commands.Remove(command);
                command.handler(command.sender, command.data);
            }
        }
    }
}
