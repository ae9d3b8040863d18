using System.Diagnostics;

namespace PeldaNor
{
    /// <summary>
    /// Crash reporting from any thread. No crash service is linked here, so the reports go to the
    /// log.
    /// </summary>
    public static class CrashlyticsThreadSafe
    {
        public static void Log(string message)
        {
            UnityEngine.Debug.Log("[Crashlytics] " + message);
        }

        public static void LogError(string message)
        {
            UnityEngine.Debug.LogError("[Crashlytics] " + message);
        }

        public static void RecordCustomException(string name, string reason, string stackTrace)
        {
            UnityEngine.Debug.LogError("[Crashlytics] " + name + ": " + reason + "\n" + stackTrace);
        }

        public static void RecordCustomException(string name, string reason, StackTrace stackTrace)
        {
            RecordCustomException(name, reason, stackTrace != null ? stackTrace.ToString() : string.Empty);
        }
    }
}
