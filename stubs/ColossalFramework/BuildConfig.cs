// Stand-in for the framework's build facts: versions, their packing, and type/assembly resolution for old data.
using System;
using System.Reflection;

namespace ColossalFramework
{
	public static class BuildConfig
	{
		public enum ReleaseType
		{
			Prototype,
			Alpha,
			Beta,
			Final
		}

		public enum BuildType
		{
			Unknown,
			Release
		}

		// The newest save data format this build writes and reads.
		public const uint SAVE_DATA_FORMAT_VERSION = 116019u;

		public const uint APPLICATION_VERSION_A = 1u;

		public const uint APPLICATION_VERSION_B = 0u;

		public const uint APPLICATION_VERSION_C = 0u;

		public const ReleaseType APPLICATION_RELEASE_TYPE = ReleaseType.Final;

		public const uint APPLICATION_VERSION_D = 1u;

		public const BuildType APPLICATION_BUILD_TYPE = BuildType.Release;

		// Packs a version into one number that orders the way the versions do.
		public static uint MakeVersionNumber(uint a, uint b, uint c, ReleaseType type, uint d, BuildType build)
		{
			return ((a & 0xFFu) << 24) | ((b & 0xFFu) << 16) | ((c & 0x3Fu) << 10) | (((uint)type & 0x3u) << 8) | ((d & 0x3Fu) << 2) | ((uint)build & 0x3u);
		}

		public static string VersionToString(uint a, uint b, uint c, ReleaseType type, uint d)
		{
			return a + "." + b + "." + c + "-" + "pabf"[(int)type] + d;
		}

		public static uint applicationVersionNumber => MakeVersionNumber(APPLICATION_VERSION_A, APPLICATION_VERSION_B, APPLICATION_VERSION_C, APPLICATION_RELEASE_TYPE, APPLICATION_VERSION_D, APPLICATION_BUILD_TYPE);

		public static string applicationVersion => VersionToString(APPLICATION_VERSION_A, APPLICATION_VERSION_B, APPLICATION_VERSION_C, APPLICATION_RELEASE_TYPE, APPLICATION_VERSION_D);

		public static string applicationVersionFull => applicationVersion + " (" + APPLICATION_BUILD_TYPE + ", data format " + SAVE_DATA_FORMAT_VERSION + ")";

		// Serves both AssemblyResolve (args.Name is an assembly) and TypeResolve (args.Name is a type): answers a loaded assembly.
		public static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			string simpleName = new AssemblyName(SafeAssemblyName(args.Name)).Name;
			Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly assembly in loaded)
			{
				if (assembly.GetName().Name == simpleName)
				{
					return assembly;
				}
			}
			string typeName = StripAssembly(args.Name);
			foreach (Assembly assembly in loaded)
			{
				if (assembly.GetType(typeName, false) != null)
				{
					return assembly;
				}
			}
			CODebugBase<InternalLogChannel>.Warn(InternalLogChannel.BuildConfig, "Could not resolve " + args.Name);
			return null;
		}

		// Maps a type name stored by an older build (perhaps naming another assembly or version) to a loaded type's name, or null.
		public static string ResolveLegacyType(string type)
		{
			if (string.IsNullOrEmpty(type))
			{
				return null;
			}
			Type found = Type.GetType(type, false);
			if (found == null)
			{
				string typeName = StripAssembly(type);
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					found = assembly.GetType(typeName, false);
					if (found != null)
					{
						break;
					}
				}
			}
			return found?.AssemblyQualifiedName;
		}

		// "Ns.Type, Assembly, Version=..." gives "Ns.Type"; generic arguments in brackets are kept.
		private static string StripAssembly(string name)
		{
			int depth = 0;
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				if (c == '[')
				{
					depth++;
				}
				else if (c == ']')
				{
					depth--;
				}
				else if (c == ',' && depth == 0)
				{
					return name.Substring(0, i).Trim();
				}
			}
			return name.Trim();
		}

		private static string SafeAssemblyName(string name)
		{
			try
			{
				new AssemblyName(name);
				return name;
			}
			catch (Exception)
			{
				return "_";
			}
		}
	}
}
