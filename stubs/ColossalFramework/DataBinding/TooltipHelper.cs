// Stand-in for the framework's tooltip text: key/value pairs packed in one string, read back by BindPropertyByKey.
using System;
using System.Collections.Generic;
using System.Text;

namespace ColossalFramework.DataBinding
{
	public static class TooltipHelper
	{
		private const char kPairSeparator = '\u001E';

		private const char kValueSeparator = '\u001F';

		// Packs key, value, key, value... (an odd last key gets an empty value).
		public static string Format(params string[] keyValues)
		{
			List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
			for (int i = 0; i < keyValues.Length; i += 2)
			{
				pairs.Add(new KeyValuePair<string, string>(keyValues[i], i + 1 < keyValues.Length ? keyValues[i + 1] : string.Empty));
			}
			return Pack(pairs);
		}

		// Both texts' pairs; a key in both takes the second value.
		public static string Append(string text, string more)
		{
			List<KeyValuePair<string, string>> pairs = Parse(text);
			foreach (KeyValuePair<string, string> pair in Parse(more))
			{
				Set(pairs, pair.Key, pair.Value);
			}
			return Pack(pairs);
		}

		// Sets the value of each given key (added when missing).
		public static string Replace(string text, params string[] keyValues)
		{
			List<KeyValuePair<string, string>> pairs = Parse(text);
			for (int i = 0; i + 1 < keyValues.Length; i += 2)
			{
				Set(pairs, keyValues[i], keyValues[i + 1]);
			}
			return Pack(pairs);
		}

		// A hash of the text's set of keys; a binding with the same keys has the same hash.
		public static int GetHashCode(string text)
		{
			List<string> keys = new List<string>();
			foreach (KeyValuePair<string, string> pair in Parse(text))
			{
				keys.Add(pair.Key);
			}
			return HashKeys(keys);
		}

		internal static int HashKeys(IEnumerable<string> keys)
		{
			SortedSet<string> sorted = new SortedSet<string>(keys, StringComparer.Ordinal);
			int hash = 17;
			foreach (string key in sorted)
			{
				foreach (char c in key)
				{
					hash = unchecked(hash * 31 + c);
				}
				hash = unchecked(hash * 31 + kPairSeparator);
			}
			return hash;
		}

		// The pairs of a packed text; a plain text (no pairs) is one "text" pair.
		internal static List<KeyValuePair<string, string>> Parse(string text)
		{
			List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
			if (string.IsNullOrEmpty(text))
			{
				return pairs;
			}
			if (text.IndexOf(kValueSeparator) < 0)
			{
				pairs.Add(new KeyValuePair<string, string>("text", text));
				return pairs;
			}
			foreach (string part in text.Split(kPairSeparator))
			{
				int split = part.IndexOf(kValueSeparator);
				if (split >= 0)
				{
					pairs.Add(new KeyValuePair<string, string>(part.Substring(0, split), part.Substring(split + 1)));
				}
			}
			return pairs;
		}

		private static void Set(List<KeyValuePair<string, string>> pairs, string key, string value)
		{
			for (int i = 0; i < pairs.Count; i++)
			{
				if (pairs[i].Key == key)
				{
					pairs[i] = new KeyValuePair<string, string>(key, value);
					return;
				}
			}
			pairs.Add(new KeyValuePair<string, string>(key, value));
		}

		private static string Pack(List<KeyValuePair<string, string>> pairs)
		{
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < pairs.Count; i++)
			{
				if (i > 0)
				{
					result.Append(kPairSeparator);
				}
				result.Append(pairs[i].Key).Append(kValueSeparator).Append(pairs[i].Value ?? string.Empty);
			}
			return result.ToString();
		}
	}
}
