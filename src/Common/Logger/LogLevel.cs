/*
 * Log severities, valued 0 for Debug up to 3 for Error.
 */
namespace Common.Logger
{

public enum LogLevel
{
    Debug,
    Info,
    Warn,
    Error
}

}
