using UnityEngine;

/// <summary>
/// Debug output that the app turns on with EnableLogs; errors are always written.
/// </summary>
public static class DebugAG
{
    public static bool LogsEnabled { get; private set; }

    public static void EnableLogs()
    {
        LogsEnabled = true;
    }

    public static void DisableLogs()
    {
        LogsEnabled = false;
    }

    public static void Log(object message)
    {
        if (LogsEnabled)
        {
            Debug.Log(message);
        }
    }

    public static void LogWarning(object message)
    {
        if (LogsEnabled)
        {
            Debug.LogWarning(message);
        }
    }

    public static void LogError(object message)
    {
        Debug.LogError(message);
    }
}

/// <summary>
/// this.Log(...) on any object: the message goes out prefixed with the caller's type.
/// </summary>
public static class DebugAGExtensionMethods
{
    public static void Log(this object caller, object message)
    {
        DebugAG.Log(Prefix(caller) + message);
    }

    public static void LogWarning(this object caller, object message)
    {
        DebugAG.LogWarning(Prefix(caller) + message);
    }

    public static void LogError(this object caller, object message)
    {
        DebugAG.LogError(Prefix(caller) + message);
    }

    static string Prefix(object caller)
    {
        return caller == null ? "" : "[" + caller.GetType().Name + "] ";
    }
}
