// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System;

namespace UnityEngine
{
    /// <summary>The engine's log: writes to the console and hands each entry to the log callback.</summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        /// <summary>The exception and the ones inside it (" ---> "), with the stack trace of the innermost.</summary>
        public static void LogException(Exception exception)
        {
            string condition = exception.GetType().FullName + ": " + exception.Message;
            string stackTrace = exception.StackTrace ?? "";
            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
            {
                condition += " ---> " + inner.GetType().FullName + ": " + inner.Message;
                stackTrace = (inner.StackTrace ?? "") + Environment.NewLine + "   --- end of inner exception ---" + Environment.NewLine + stackTrace;
            }
            Application.Emit(condition, stackTrace, LogType.Exception);
        }

        /// <summary>Pauses the player in the editor (Engine.Paused); a player build goes on.</summary>
        public static void Break()
        {
            if (Application.isEditor)
                Engine.Paused = true;
        }

        static void Write(LogType type, object message)
        {
            Application.Emit(message == null ? "Null" : message.ToString(), null, type);
        }
    }
}
