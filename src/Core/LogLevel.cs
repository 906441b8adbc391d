/*
 * Log severities ordered lowest first, from Debug to Error.
 */
namespace EvroLin.Core;

public enum LogLevel
{
    Debug,
    Info,
    Warning,
    Error,
}
