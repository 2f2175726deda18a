namespace Common.Logger.Writers
{

/// <summary>
/// Writes log lines to the engine's Debug log, warnings and errors under their own levels.
/// </summary>
public static class DebugLogWriter
{
    public static void Write(LogLevel level, string text)
    {
        switch (level)
        {
            case LogLevel.Warn:
                UnityEngine.Debug.LogWarning(text);
                break;
            case LogLevel.Error:
                UnityEngine.Debug.LogError(text);
                break;
            default:
                UnityEngine.Debug.Log(text);
                break;
        }
    }
}

}
