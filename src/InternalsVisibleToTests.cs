// The task manager queues tasks through internal members (addTask, removeTasks); the tests queue
// them the same way.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]
