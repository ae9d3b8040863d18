/*
 * Routes StoryPlayer log messages through one scene instance, which filters them by a minimum
 * level and adds a prefix. Warnings, errors and exceptions also go to optional callbacks before
 * Unity's console. Static calls do nothing while no instance is alive, and the most recently
 * awakened instance receives them.
 */
using UnityEngine;
using System;

namespace StoryPlayer
{
    public class StoryPlayerLogger : MonoBehaviour
    {
        public LogLevel MinimumLevel = LogLevel.Info;

        /// <summary>
        /// The empty defaults let Log invoke these without null checks; assign handlers to observe
        /// messages.
        /// </summary>
        public Action<String>  OnWarning = (_) => { };
        public Action<String>  OnError = (_) => { };
        public Action<String>  OnException = (_) => { };
        private static StoryPlayerLogger _instance;


        void Awake()
        {
            _instance = this;
        }

        void OnDestroy()
        {
            _instance = null;
        }

        public static void SetLogMinimumLevel(LogLevel level)
        {
            if (_instance == null) return;
            _instance.MinimumLevel = level;
        }

        public static void LogDebug(string log)
        {
            if (_instance == null) return;
            _instance.Log(LogLevel.Debug, log);
        }

        public static void LogInfo(string log)
        {
            if (_instance == null) return;
            _instance.Log(LogLevel.Info, log);
        }

        public static void LogWarning(string log)
        {
            if (_instance == null) return;
            _instance.Log(LogLevel.Warning, log);
        }

        public static void LogError(string log)
        {
            if (_instance == null) return;
            _instance.Log(LogLevel.Error, log);
        }

        public static void LogException(string log)
        {
            if (_instance == null) return;
            _instance.Log(LogLevel.Exception, log);
        }

        private void Log(LogLevel level, string message)
        {
            var log = "StoryPlayer: ";
            // Levels are compared by their enum values, so any level ordered below MinimumLevel is
            // dropped before a callback runs.
            if (level < MinimumLevel) return;
            if (level == LogLevel.Error)
            {
                OnError(message);
                Debug.LogError(log + message);
            }
            else if (level == LogLevel.Warning)
            {
                OnWarning(message);
                Debug.LogWarning(log + message);
            }
            else if (level == LogLevel.Exception)
            {
                OnException(message);
                // Exception-level messages are wrapped in a new Exception so Unity logs them as
                // exceptions; nothing is thrown.
                Debug.LogException(new Exception(log + message));
            }
            else if (level == LogLevel.Info || level == LogLevel.Debug)
            {
                // Info and Debug messages reach the console but have no callback.
                Debug.Log(log + message);
            }
            
        }
    }
}
