// Stand-in for the framework's channel logger: filters by an enabled channel mask and writes through the engine's Debug.
using System;
using UnityEngine;

namespace ColossalFramework
{
	public class CODebugBase<T> where T : struct, Enum
	{
		private static long sEnabledMask = -1L;

		// When set, Log messages of disabled channels are written too.
		public static bool verbose;

		public static void EnableChannels(T channels)
		{
			sEnabledMask = Convert.ToInt64(channels);
		}

		private static bool IsEnabled(T channel)
		{
			return (Convert.ToInt64(channel) & sEnabledMask) != 0L;
		}

		public static void Log(T channel, string message)
		{
			if (verbose || IsEnabled(channel))
			{
				UnityEngine.Debug.Log(Format(channel, message));
			}
		}

		public static void Warn(T channel, string message)
		{
			Warn(channel, message, null);
		}

		public static void Warn(T channel, string message, GameObject context)
		{
			if (IsEnabled(channel))
			{
				UnityEngine.Debug.LogWarning(Format(channel, message), context);
			}
		}

		public static void Error(T channel, string message)
		{
			Error(channel, message, null);
		}

		public static void Error(T channel, string message, GameObject context)
		{
			UnityEngine.Debug.LogError(Format(channel, message), context);
		}

		private static string Format(T channel, string message)
		{
			return "[" + channel + "] " + message;
		}
	}
}
