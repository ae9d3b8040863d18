/*
 * Routes story player log messages through one scene instance that filters them by a minimum
 * level. That instance passes warnings, errors and exceptions to callbacks others can subscribe to
 * and writes them to the Unity console. The static methods drop messages without notice while no
 * instance exists.
 */
using System;
using UnityEngine;


namespace PeldaNor.StoryPlayer
{
	public class StoryPlayerLogger : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake and cleared in OnDestroy. OnDestroy clears it even if another instance has
		/// replaced it since.
		/// </summary>
		private static StoryPlayerLogger _instance;



		#region API

		public LogLevel MinimumLevel = LogLevel.Info;
		/// <summary>
		/// Starts as an empty delegate so it can be invoked without any subscriber.
		/// </summary>
		public Action<string> OnWarning = delegate { };
		public Action<string> OnError = delegate { };
		public Action<string> OnException = delegate { };

		void Awake()
		{
			_instance = this;
		}

		void OnDestroy()
		{
			_instance = null;
		}

		public static void LogDebug(string log)
		{
			if (_instance == null)
				return;

			_instance.Log(LogLevel.Debug, log);
		}

		public static void LogInfo(string log)
		{
			if (_instance == null)
				return;
			
			_instance.Log(LogLevel.Info, log);
		}

		public static void LogWarning(string log)
		{
			if (_instance == null)
				return;
			
			_instance.Log(LogLevel.Warning, log);
		}

		public static void LogError(string log)
		{
			if (_instance == null)
				return;
			
			_instance.Log(LogLevel.Error, log);
		}

		public static void LogException(string log)
		{
			if (_instance == null)
				return;

			_instance.Log(LogLevel.Exception, log);
		}
			
		//Debug logging, no fancy, simple and easy to wrap any logging system
		void Log(LogLevel level, string message)
		{
			// Compares enum values, so filtering follows the order in which LogLevel is declared.
			// Debug and Info messages reach the console but no callback.
			if (level >= MinimumLevel)
			{
				if (level == LogLevel.Error)
				{
					OnError(message);
					Debug.LogError(message);
				}
				else if (level == LogLevel.Warning)
				{
					OnWarning(message);
					Debug.LogWarning(message);
				}
				else if (level == LogLevel.Exception)
				{
					OnException(message);
					Debug.LogError(message);
				}
				else if (level == LogLevel.Info || level == LogLevel.Debug)
				{
					Debug.Log(message);
				}

			}
		}
		#endregion
	}
}
