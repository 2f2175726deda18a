using System;

using Common.Logger.Printers;
using Common.Logger.Writers;

namespace Common.Logger
{

/// <summary>
/// Per-class log. Every line names the class it was made for and goes to the engine's Debug log.
/// A logger made with debugEnabled false drops its Debug and Info lines; warnings, errors and
/// failed asserts are always written.
/// </summary>
public class Logger
{
    private readonly Type _owner;
    private readonly bool _debugEnabled;

    private Logger(Type owner, bool debugEnabled)
    {
        _owner = owner;
        _debugEnabled = debugEnabled;
    }

    public static Logger get(Type owner)
    {
        return get(owner, true);
    }

    public static Logger get(Type owner, bool debugEnabled)
    {
        return new Logger(owner, debugEnabled);
    }

    public void Debug(string format, params object[] args)
    {
        if (_debugEnabled)
            DebugLogWriter.Write(LogLevel.Debug, MessagePrinter.Print(_owner, format, args));
    }

    public void Info(string format, params object[] args)
    {
        if (_debugEnabled)
            DebugLogWriter.Write(LogLevel.Info, MessagePrinter.Print(_owner, format, args));
    }

    public void Warn(string format, params object[] args)
    {
        DebugLogWriter.Write(LogLevel.Warn, MessagePrinter.Print(_owner, format, args));
    }

    public void Error(string format, params object[] args)
    {
        DebugLogWriter.Write(LogLevel.Error, MessagePrinter.Print(_owner, format, args));
    }

    /// <summary>
    /// Error with the exception that caused it, if any, written after the message.
    /// </summary>
    public void ErrorA(string message, Exception exception = null)
    {
        DebugLogWriter.Write(LogLevel.Error, MessagePrinter.Print(_owner, message, exception));
    }

    public void Assert(bool condition, string message = "Assertion failed")
    {
        if (!condition)
            DebugLogWriter.Write(LogLevel.Error, MessagePrinter.Print(_owner, "Assert: " + message, (object[])null));
    }
}

}
