// Stand-in for the engine's Debug: writes to the console and fires Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Always true here; in Unity it is false in a player built without the Development Build
		/// option.
		/// </summary>
		public static bool isDebugBuild => true;

		public static void Log(object message) => Write(LogType.Log, message, null);
		public static void LogWarning(object message) => Write(LogType.Warning, message, null);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
		public static void LogError(object message) => Write(LogType.Error, message, null);
		public static void LogError(object message, Object context) => Write(LogType.Error, message, context);

		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);

		public static void LogException(Exception exception) => LogException(exception, null);

		public static void LogException(Exception exception, Object context)
		{
			string text = exception == null ? "Null exception" : exception.GetType().Name + ": " + exception.Message;
			Write(LogType.Exception, text, context, exception?.StackTrace ?? string.Empty);
		}

		static void Write(LogType type, object message, Object context)
		{
			Write(type, message, context, Environment.StackTrace);
		}

		static void Write(LogType type, object message, Object context, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			string prefix = type == LogType.Log ? string.Empty : type + ": ";
			string where = (object)context != null && context ? " (" + context.name + ")" : string.Empty;
			Console.WriteLine(prefix + text + where);
			Application.RaiseLogMessage(text, stackTrace, type);
		}
	}
}
