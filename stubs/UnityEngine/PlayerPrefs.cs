// Stand-in for the engine's PlayerPrefs: a dictionary saved to PlayerPrefs.txt in the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_values;

		static string FilePath => Path.Combine(Application.dataPath, "PlayerPrefs.txt");

		static Dictionary<string, string> Values
		{
			get
			{
				if (s_values == null)
				{
					s_values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int eq = line.IndexOf('=');
							if (eq > 0)
							{
								s_values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
							}
						}
					}
				}
				return s_values;
			}
		}

		public static void SetInt(string key, int value)
		{
			lock (typeof(PlayerPrefs))
			{
				Values[key] = value.ToString(CultureInfo.InvariantCulture);
				// Every SetInt rewrites the whole file at once, whereas the engine keeps changes
				// in memory until Save is called or the application quits.
				Save();
			}
		}

		public static void Save()
		{
			lock (typeof(PlayerPrefs))
			{
				List<string> lines = new List<string>();
				foreach (KeyValuePair<string, string> kv in Values)
				{
					lines.Add(Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value));
				}
				File.WriteAllLines(FilePath, lines);
			}
		}
	}
}
