using System;

namespace Common.Logger.Printers
{

/// <summary>
/// Makes the text of one log line: "[Class] message". The arguments are put into the message as
/// string.Format does only when there are some, so a message holding braces is written as is.
/// </summary>
public static class MessagePrinter
{
    public static string Print(Type owner, string format, object[] args)
    {
        string message = (args != null && args.Length > 0) ? string.Format(format, args) : format;
        return string.Format("[{0}] {1}", owner != null ? owner.Name : "-", message);
    }

    public static string Print(Type owner, string message, Exception exception)
    {
        return exception == null ? Print(owner, message, (object[])null) : Print(owner, message + "\n" + exception, (object[])null);
    }
}

}
