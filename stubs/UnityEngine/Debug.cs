// Stand-in for the Unity engine (UnityEngine.Debug): the log, written to the console and handed to
// Application.logMessageReceived.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Messages print to the console and reach the log event; the context argument is ignored,
	/// while Unity links the entry to it.
	/// </summary>
	public static class Debug
	{
		private static readonly object consoleLock = new object();

		/// <summary>A release player unless a test sets it.</summary>
		public static bool isDebugBuild { get; set; }

		public static void Log(object message, Object context = null)
		{
			Write(LogType.Log, message, null);
		}

		public static void LogWarning(object message, Object context = null)
		{
			Write(LogType.Warning, message, null);
		}

		public static void LogError(object message, Object context = null)
		{
			Write(LogType.Error, message, null);
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			LogError(string.Format(format, args));
		}

		private static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (consoleLock)
				Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.RaiseLog(text, stackTrace ?? string.Empty, type);
		}
	}
}
