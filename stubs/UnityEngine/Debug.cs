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

        public static void LogException(Exception exception)
        {
            Application.Emit(exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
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
