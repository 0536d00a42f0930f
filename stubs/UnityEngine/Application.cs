// Stand-in for the engine's Application: paths under one data folder (GAME_DATA_DIR or ./Data), quitting, log event.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static bool s_quitCancelled;

		public static event LogCallback logMessageReceived;

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		static string DataRoot
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
				{
					dir = Path.Combine(Directory.GetCurrentDirectory(), "Data");
				}
				return Path.GetFullPath(dir);
			}
		}

		static string Folder(string sub)
		{
			string path = sub == null ? DataRoot : Path.Combine(DataRoot, sub);
			Directory.CreateDirectory(path);
			return path.Replace('\\', '/');
		}

		public static string dataPath => Folder(null);
		public static string persistentDataPath => Folder("Persistent");

		public static bool isPlaying => true;
		public static bool isEditor => false;

		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;

		// The OS user-interface language; a machine with no language set (the invariant culture) counts as English.
		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo culture = CultureInfo.CurrentUICulture;
				if (culture.Equals(CultureInfo.InvariantCulture))
				{
					return SystemLanguage.English;
				}
				if (culture.Name.StartsWith("zh", StringComparison.Ordinal))
				{
					return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
				}
				while (!culture.IsNeutralCulture && !culture.Parent.Equals(CultureInfo.InvariantCulture))
				{
					culture = culture.Parent;
				}
				string english = culture.EnglishName;
				int paren = english.IndexOf(" (", StringComparison.Ordinal);
				if (paren > 0)
				{
					english = english.Substring(0, paren);
				}
				if (culture.TwoLetterISOLanguageName == "nb" || culture.TwoLetterISOLanguageName == "nn")
				{
					return SystemLanguage.Norwegian;
				}
				return Enum.TryParse(english, out SystemLanguage lang) ? lang : SystemLanguage.Unknown;
			}
		}

		// Every live script hears OnApplicationQuit; unless one cancels, EngineLoop.quitRequested is set.
		public static void Quit()
		{
			if (EngineLoop.SendApplicationQuit())
			{
				EngineLoop.quitRequested = true;
			}
		}

		public static void CancelQuit()
		{
			s_quitCancelled = true;
		}

		// No browser is opened from here: the request is logged.
		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		// No renderer: nothing is captured, the request (with the size the shot would have) is logged.
		public static void CaptureScreenshot(string filename, int superSize)
		{
			int factor = superSize < 1 ? 1 : superSize;
			Debug.Log("CaptureScreenshot skipped (no renderer): " + filename + " at " + Screen.width * factor + "x" + Screen.height * factor);
		}
	}
}
