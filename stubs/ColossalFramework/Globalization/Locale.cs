// Stand-in for the framework's Locale: localized text looked up by identifier, key and index, read from a locale file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ColossalFramework.Globalization
{
	public class Locale
	{
		public struct Key : IEquatable<Key>
		{
			public string m_Identifier;
			public string m_Key;
			public int m_Index;

			public bool Equals(Key other)
			{
				return m_Identifier == other.m_Identifier && (m_Key ?? string.Empty) == (other.m_Key ?? string.Empty) && m_Index == other.m_Index;
			}

			public override bool Equals(object obj)
			{
				return obj is Key && Equals((Key)obj);
			}

			public override int GetHashCode()
			{
				return HashCode.Combine(m_Identifier, m_Key ?? string.Empty, m_Index);
			}

			public override string ToString()
			{
				string text = m_Identifier;
				if (!string.IsNullOrEmpty(m_Key))
				{
					text = text + "[" + m_Key + "]";
				}
				return text + ":" + m_Index;
			}
		}

		// Variants per identifier and key; the key part is "" when absent.
		private readonly Dictionary<(string, string), List<string>> m_Entries = new Dictionary<(string, string), List<string>>();

		// When set on an override locale, its strings come after the base strings instead of replacing them.
		public bool appendOverride;

		public static Locale LocaleOverride { get; set; }

		private static Locale current
		{
			get { return LocaleManager.instance.m_Locale; }
		}

		// Reads a locale file: one entry per line, "ID=text" or "ID[KEY]=text"; repeating an entry adds its next variant.
		// Blank lines and lines starting with '#' are skipped; "\n" in a text stands for a line break.
		public static Locale Load(string path)
		{
			Locale locale = new Locale();
			foreach (string rawLine in File.ReadAllLines(path, Encoding.UTF8))
			{
				string line = rawLine.TrimStart();
				if (line.Length == 0 || line[0] == '#')
				{
					continue;
				}
				int eq = line.IndexOf('=');
				if (eq <= 0)
				{
					continue;
				}
				string name = line.Substring(0, eq).Trim();
				string text = line.Substring(eq + 1).Replace("\\n", "\n");
				string key = string.Empty;
				int open = name.IndexOf('[');
				if (open > 0 && name.EndsWith("]"))
				{
					key = name.Substring(open + 1, name.Length - open - 2);
					name = name.Substring(0, open);
				}
				locale.AddLocalizedString(new Key { m_Identifier = name, m_Key = key }, text);
			}
			return locale;
		}

		private void AddLocalizedString(Key k, string text)
		{
			var id = (k.m_Identifier, k.m_Key ?? string.Empty);
			if (!m_Entries.TryGetValue(id, out List<string> list))
			{
				list = new List<string>();
				m_Entries.Add(id, list);
			}
			list.Add(text);
		}

		// Puts a text at the key's index, growing the variant list as needed.
		internal void SetLocalizedString(Key k, string text)
		{
			var id = (k.m_Identifier, k.m_Key ?? string.Empty);
			if (!m_Entries.TryGetValue(id, out List<string> list))
			{
				list = new List<string>();
				m_Entries.Add(id, list);
			}
			while (list.Count <= k.m_Index)
			{
				list.Add(string.Empty);
			}
			list[k.m_Index] = text;
		}

		private List<string> Own(string id, string key)
		{
			if (id == null)
			{
				return null;
			}
			m_Entries.TryGetValue((id, key ?? string.Empty), out List<string> list);
			return list;
		}

		// This locale's own text at the key, or null.
		internal string Find(Key k)
		{
			List<string> list = Own(k.m_Identifier, k.m_Key);
			return list != null && k.m_Index >= 0 && k.m_Index < list.Count ? list[k.m_Index] : null;
		}

		// The variants seen by callers: the override's replace or follow the locale's own.
		private static List<string> Variants(string id, string key)
		{
			Locale locale = current;
			List<string> own = locale != null ? locale.Own(id, key) : null;
			List<string> over = LocaleOverride != null ? LocaleOverride.Own(id, key) : null;
			if (over == null || over.Count == 0)
			{
				return own;
			}
			if (own == null || !LocaleOverride.appendOverride)
			{
				return over;
			}
			List<string> both = new List<string>(own);
			both.AddRange(over);
			return both;
		}

		private static string Missing(string id, string key, int index)
		{
			return new Key { m_Identifier = id, m_Key = key, m_Index = index }.ToString();
		}

		private static string Lookup(string id, string key, int index, bool warn)
		{
			List<string> list = Variants(id, key);
			if (list != null && index >= 0 && index < list.Count)
			{
				return list[index];
			}
			if (warn)
			{
				UnityEngine.Debug.LogWarning("Locale: no text for " + Missing(id, key, index));
			}
			return Missing(id, key, index);
		}

		public static string Get(string id)
		{
			return Lookup(id, null, 0, true);
		}

		public static string Get(string id, string key)
		{
			return Lookup(id, key, 0, true);
		}

		public static string Get(string id, int index)
		{
			return Lookup(id, null, index, true);
		}

		public static string Get(string id, string key, int index)
		{
			return Lookup(id, key, index, true);
		}

		public static string GetUnchecked(string id, string key)
		{
			return Lookup(id, key, 0, false);
		}

		public static bool GetUnchecked(string id, string key, out string text)
		{
			List<string> list = Variants(id, key);
			if (list != null && list.Count > 0)
			{
				text = list[0];
				return true;
			}
			text = null;
			return false;
		}

		public static bool Exists(string id)
		{
			return Exists(id, null);
		}

		public static bool Exists(string id, string key)
		{
			List<string> list = Variants(id, key);
			return list != null && list.Count > 0;
		}

		public static uint Count(string id)
		{
			return Count(id, null);
		}

		public static uint Count(string id, string key)
		{
			List<string> list = Variants(id, key);
			if (list == null)
			{
				UnityEngine.Debug.LogWarning("Locale: no text for " + Missing(id, key, 0));
				return 0u;
			}
			return (uint)list.Count;
		}

		public static uint CountUnchecked(string id)
		{
			return CountUnchecked(id, null);
		}

		public static uint CountUnchecked(string id, string key)
		{
			List<string> list = Variants(id, key);
			return list != null ? (uint)list.Count : 0u;
		}

		public static string[] GetOverriddenLocalizedStrings(string id, string key)
		{
			List<string> list = LocaleOverride != null ? LocaleOverride.Own(id, key) : null;
			return list != null ? list.ToArray() : new string[0];
		}
	}
}
