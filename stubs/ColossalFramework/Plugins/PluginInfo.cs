// Stand-in for the framework's PluginManager.PluginInfo: one mod folder, its assemblies, its instances and its enabled state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ColossalFramework.PlatformServices;

namespace ColossalFramework.Plugins
{
	public partial class PluginManager
	{
		public class PluginInfo
		{
			private readonly PluginManager m_Manager;

			private readonly string m_Path;

			private readonly bool m_IsBuiltin;

			private readonly List<Assembly> m_Assemblies = new List<Assembly>();

			private readonly Dictionary<Type, object[]> m_Instances = new Dictionary<Type, object[]>();

			private OverrideState m_OverrideState;

			// The game version mods are made for: the running build's.
			public static Version gameVersion
			{
				get { return new Version((int)BuildConfig.APPLICATION_VERSION_A, (int)BuildConfig.APPLICATION_VERSION_B, (int)BuildConfig.APPLICATION_VERSION_C); }
			}

			internal PluginInfo(PluginManager manager, string path, bool builtin)
			{
				m_Manager = manager;
				m_Path = path;
				m_IsBuiltin = builtin;
			}

			public string name
			{
				get { return Path.GetFileName(m_Path); }
			}

			public string modPath
			{
				get { return m_Path; }
			}

			public bool isBuiltin
			{
				get { return m_IsBuiltin; }
			}

			// A mod folder named by a number is a workshop item.
			public PublishedFileId publishedFileID
			{
				get
				{
					ulong id;
					return ulong.TryParse(name, out id) ? new PublishedFileId(id) : PublishedFileId.invalid;
				}
			}

			private SavedBool enabledSetting
			{
				get { return new SavedBool(name + ".enabled", assetStateSettingsFile, false); }
			}

			// A scenario's override wins over the saved choice while it is set.
			public bool isEnabled
			{
				get
				{
					if (m_OverrideState != OverrideState.NoOverride)
					{
						return m_OverrideState == OverrideState.Enabled;
					}
					return enabledSetting.value;
				}
				set
				{
					if (enabledSetting.value == value)
					{
						return;
					}
					enabledSetting.value = value;
					if (value)
					{
						LoadAssemblies();
					}
					m_Manager.OnPluginStateChanged();
				}
			}

			public OverrideState overrideState
			{
				get { return m_OverrideState; }
				set
				{
					if (m_OverrideState != value)
					{
						m_OverrideState = value;
						if (isEnabled)
						{
							LoadAssemblies();
						}
						m_Manager.OnPluginStateChanged();
					}
				}
			}

			public bool instanceCreated
			{
				get { return m_Instances.Count > 0; }
			}

			// True when every loaded assembly was built against the running game version or a later one.
			public bool madeForCurrentGameVersion
			{
				get
				{
					foreach (Assembly assembly in m_Assemblies)
					{
						foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
						{
							if (userModType != null && reference.Name == userModType.Assembly.GetName().Name && reference.Version != null && reference.Version < userModType.Assembly.GetName().Version)
							{
								return false;
							}
						}
					}
					return true;
				}
			}

			internal void LoadAssemblies()
			{
				if (m_Assemblies.Count > 0 || !Directory.Exists(m_Path))
				{
					return;
				}
				foreach (string file in Directory.GetFiles(m_Path, "*.dll"))
				{
					try
					{
						m_Assemblies.Add(Assembly.LoadFrom(file));
					}
					catch (Exception ex)
					{
						LogMessage(MessageType.Error, "Could not load " + file + ": " + ex.Message);
					}
				}
			}

			// Creates, once, one instance of every public class in the mod's assemblies that implements T.
			public T[] GetInstances<T>() where T : class
			{
				object[] found;
				if (!m_Instances.TryGetValue(typeof(T), out found))
				{
					List<object> list = new List<object>();
					foreach (Assembly assembly in m_Assemblies)
					{
						foreach (Type type in assembly.GetExportedTypes())
						{
							if (typeof(T).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
							{
								list.Add(Activator.CreateInstance(type));
							}
						}
					}
					found = list.ToArray();
					m_Instances[typeof(T)] = found;
				}
				T[] result = new T[found.Length];
				for (int i = 0; i < found.Length; i++)
				{
					result[i] = (T)found[i];
				}
				return result;
			}

			public override string ToString()
			{
				return "[" + name + " (" + modPath + ")" + (isBuiltin ? " builtin" : string.Empty) + "]";
			}
		}
	}
}
