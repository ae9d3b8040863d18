using UnityEngine;

namespace TaltaZo
{
    /// <summary>
    /// Log lines made of several parts, written to the Unity console.
    /// </summary>
    public static class Log
    {
        public static void Info(params string[] parts)
        {
            Debug.Log(Join(parts));
        }

        public static void Warning(params string[] parts)
        {
            Debug.LogWarning(Join(parts));
        }

        public static void Error(params string[] parts)
        {
            Debug.LogError(Join(parts));
        }

        /// <summary>
        /// A failure report: where it happened, what, the exception or object if any, and a
        /// detail such as the URL.
        /// </summary>
        public static void AddToLog(string className, string methodName, string message, object exception, string detail)
        {
            Warning(className + "." + methodName, message, exception == null ? "" : exception.ToString(), detail);
        }

        static string Join(string[] parts)
        {
            return parts == null ? "" : "[" + string.Join("][", parts) + "]";
        }
    }
}
