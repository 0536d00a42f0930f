// Stand-in for the framework's PluginManager: finds the mods in the "Mods" folder, loads their assemblies and keeps their enabled state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ColossalFramework.IO;
using ColossalFramework.PlatformServices;
using UnityEngine;

namespace ColossalFramework.Plugins
{
	public partial class PluginManager : Singleton<PluginManager>
	{
		public enum MessageType
		{
			Error,
			Warning,
			Message
		}

		public enum OverrideState
		{
			NoOverride,
			Enabled,
			Disabled
		}

		public delegate void AddMessageHandler(MessageType type, string message);

		public delegate void PluginsChangedHandler();

		public static Type userModType;

		public static Type cameraScriptType;

		public static bool noWorkshop;

		// The settings file that keeps each mod's enabled state.
		public static string assetStateSettingsFile;

		public static event AddMessageHandler eventLogMessage;

		public event PluginsChangedHandler eventPluginsChanged;

		public event PluginsChangedHandler eventPluginsStateChanged;

		private static string[] sAdditionalAssemblies = new string[0];

		private readonly List<PluginInfo> m_Plugins = new List<PluginInfo>();

		internal static string modsPath
		{
			get { return Path.Combine(DataLocation.localApplicationData, "Mods"); }
		}

		// Assemblies a mod's sources are compiled against; kept so mods can see them.
		public static void SetAdditionalAssemblies(params string[] paths)
		{
			sAdditionalAssemblies = paths ?? new string[0];
		}

		// Mods come as built assemblies here: source folders are reported and skipped.
		public static void CompileScripts()
		{
			if (!Directory.Exists(modsPath))
			{
				return;
			}
			foreach (string dir in Directory.GetDirectories(modsPath))
			{
				if (Directory.GetFiles(dir, "*.cs", SearchOption.AllDirectories).Length > 0 && Directory.GetFiles(dir, "*.dll").Length == 0)
				{
					LogMessage(MessageType.Warning, "Mod sources in " + dir + " are not compiled here; add the built assembly.");
				}
			}
		}

		internal static void LogMessage(MessageType type, string message)
		{
			if (eventLogMessage != null)
			{
				eventLogMessage(type, message);
			}
			else
			{
				Debug.Log(type + ": " + message);
			}
		}

		// Each folder in the Mods folder is one mod; its assemblies are loaded when it is enabled.
		public void LoadPlugins()
		{
			m_Plugins.Clear();
			if (Directory.Exists(modsPath))
			{
				string[] dirs = Directory.GetDirectories(modsPath);
				Array.Sort(dirs, StringComparer.Ordinal);
				foreach (string dir in dirs)
				{
					PluginInfo info = new PluginInfo(this, dir, false);
					m_Plugins.Add(info);
					if (info.isEnabled)
					{
						info.LoadAssemblies();
					}
				}
			}
			eventPluginsChanged?.Invoke();
		}

		public List<PluginInfo> GetPluginsInfo()
		{
			return m_Plugins;
		}

		public int modCount
		{
			get { return m_Plugins.Count; }
		}

		public int enabledModCount
		{
			get
			{
				int count = 0;
				foreach (PluginInfo info in m_Plugins)
				{
					if (info.isEnabled)
					{
						count++;
					}
				}
				return count;
			}
		}

		internal void OnPluginStateChanged()
		{
			eventPluginsStateChanged?.Invoke();
		}
	}
}
