using System.Text;
using UnityEngine;

/// <summary>
/// Keeps the game's log while it runs (debugText, its last MAX_LOG_LENGTH characters) and sends it
/// to the server's crash reports: at once with the call stack when an exception is logged, and on
/// demand through PushLogToRemoteServer.
/// </summary>
public class ErrorReporter : MonoBehaviour
{
    private const int MAX_LOG_LENGTH = 64 * 1024;

    private static ErrorReporter s_instance;

    public StringBuilder debugText = new StringBuilder();

    void Awake()
    {
        s_instance = this;
        Application.RegisterLogCallback(_onLog);
    }

    void OnDestroy()
    {
        if (s_instance == this)
            s_instance = null;
    }

    private void _onLog(string condition, string stackTrace, LogType type)
    {
        debugText.Append('[').Append(type).Append("] ").AppendLine(condition);
        if (type == LogType.Exception || type == LogType.Error)
            debugText.AppendLine(stackTrace);
        if (debugText.Length > MAX_LOG_LENGTH)
            debugText.Remove(0, debugText.Length - MAX_LOG_LENGTH);

        if (type == LogType.Exception)
            _send(stackTrace, false);
    }

    /// <summary>
    /// Sends the log kept so far as a debug report; does nothing while no reporter runs.
    /// </summary>
    public static void PushLogToRemoteServer()
    {
        if (s_instance != null)
            s_instance._send(string.Empty, true);
    }

    private void _send(string callStack, bool justDebug)
    {
        CrashReportsServiceProxy.remoteInstance.ProcessCrashData(
            SystemInfo.deviceName, SystemInfo.deviceModel, SystemInfo.deviceUniqueIdentifier,
            debugText.ToString(), callStack, EtherWorldCore.worldState.ToString(), null, justDebug,
            VersionNumber.ServerVersionString, VersionNumber.ClientVersion.ToString(), null, null,
            status =>
            {
                if (status != SharedConsts.ServerResponseCodes.OK)
                    Debug.LogWarning("Crash report not sent: " + status);
            });
    }
}
