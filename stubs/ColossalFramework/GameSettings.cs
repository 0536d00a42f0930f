// Stand-in for the framework's settings registry: the named settings files the game has opened.
using System.Collections.Generic;

namespace ColossalFramework
{
	public static class GameSettings
	{
		private static readonly Dictionary<string, SettingsFile> sFiles = new Dictionary<string, SettingsFile>();

		private static readonly object sLock = new object();

		// Registers and loads each file; a name already registered keeps its loaded file.
		public static void AddSettingsFile(params SettingsFile[] files)
		{
			foreach (SettingsFile file in files)
			{
				lock (sLock)
				{
					if (file.name == null)
					{
						throw new GameSettingsException("A settings file needs a fileName, cloudName or systemFileName");
					}
					if (sFiles.ContainsKey(file.name))
					{
						continue;
					}
					file.Load();
					sFiles.Add(file.name, file);
				}
			}
		}

		public static SettingsFile FindSettingsFileByName(string name)
		{
			lock (sLock)
			{
				sFiles.TryGetValue(name, out SettingsFile file);
				return file;
			}
		}

		// Returns the named file, opening it as a local file when nobody registered it yet.
		internal static SettingsFile GetOrAddSettingsFile(string name)
		{
			lock (sLock)
			{
				if (!sFiles.TryGetValue(name, out SettingsFile file))
				{
					file = new SettingsFile { fileName = name };
					file.Load();
					sFiles.Add(name, file);
				}
				return file;
			}
		}


		// Empties every registered file.
		public static void ClearAll()
		{
			lock (sLock)
			{
				foreach (SettingsFile file in sFiles.Values)
				{
					file.Clear();
				}
			}
		}
	}
}
