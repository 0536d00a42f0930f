// Stand-in for the framework's named settings file: key/value entries kept in a text file under the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ColossalFramework.IO;

namespace ColossalFramework
{
	public class SettingsFile
	{
		public const string extension = ".cgs";

		private readonly Dictionary<string, string> m_entries = new Dictionary<string, string>();

		private readonly object m_lock = new object();

		private string m_fileName;

		private string m_cloudName;

		private string m_systemFileName;

		// A local file in the data folder.
		public string fileName
		{
			get { return m_fileName; }
			set { m_fileName = value; }
		}

		// A file meant to follow the user between machines; offline it lives in the Cloud sub-folder.
		public string cloudName
		{
			get { return m_cloudName; }
			set { m_cloudName = value; }
		}

		// A file shared by every product of the maker; kept in the System sub-folder.
		public string systemFileName
		{
			get { return m_systemFileName; }
			set { m_systemFileName = value; }
		}

		internal string name => m_fileName ?? m_cloudName ?? m_systemFileName;

		internal string pathName
		{
			get
			{
				string folder = DataLocation.localApplicationData;
				if (m_fileName == null && m_cloudName != null)
				{
					folder = Path.Combine(folder, "Cloud");
				}
				else if (m_fileName == null && m_systemFileName != null)
				{
					folder = Path.Combine(folder, "System");
				}
				return Path.Combine(folder, name + extension);
			}
		}

		// Reads the file, creating it when it is missing.
		internal void Load()
		{
			if (name == null)
			{
				throw new GameSettingsException("A settings file needs a fileName, cloudName or systemFileName");
			}
			string path = pathName;
			lock (m_lock)
			{
				m_entries.Clear();
				if (!File.Exists(path))
				{
					WriteFile(path);
					return;
				}
				try
				{
					foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
					{
						int split = line.IndexOf('=');
						if (split > 0)
						{
							m_entries[Unescape(line.Substring(0, split))] = Unescape(line.Substring(split + 1));
						}
					}
				}
				catch (Exception ex)
				{
					throw new GameSettingsException("Settings file " + path + " could not be read", ex);
				}
			}
		}

		internal bool TryGet(string key, out string value)
		{
			lock (m_lock)
			{
				return m_entries.TryGetValue(key, out value);
			}
		}

		internal void Set(string key, string value)
		{
			lock (m_lock)
			{
				if (m_entries.TryGetValue(key, out string old) && old == value)
				{
					return;
				}
				m_entries[key] = value;
				WriteFile(pathName);
			}
		}

		public void DeleteEntry(string key)
		{
			lock (m_lock)
			{
				if (m_entries.Remove(key))
				{
					WriteFile(pathName);
				}
			}
		}

		internal void Clear()
		{
			lock (m_lock)
			{
				m_entries.Clear();
				WriteFile(pathName);
			}
		}

		/// <summary>
		/// In this stub the entries are written as UTF-8 text lines of escaped key=value pairs,
		/// while the framework's .cgs settings files are binary.
		/// </summary>
		private void WriteFile(string path)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			StringBuilder text = new StringBuilder();
			List<string> keys = new List<string>(m_entries.Keys);
			keys.Sort(StringComparer.Ordinal);
			foreach (string key in keys)
			{
				text.Append(Escape(key)).Append('=').Append(Escape(m_entries[key])).Append('\n');
			}
			string temp = path + ".tmp";
			File.WriteAllText(temp, text.ToString(), new UTF8Encoding(false));
			File.Move(temp, path, true);
		}

		private static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\e");
		}

		private static string Unescape(string s)
		{
			StringBuilder result = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char next = s[++i];
					result.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next == 'e' ? '=' : next);
				}
				else
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}
	}
}
