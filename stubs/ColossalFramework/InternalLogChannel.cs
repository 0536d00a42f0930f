// Stand-in for the framework's own log channels (a flags mask).
using System;

namespace ColossalFramework
{
	[Flags]
	public enum InternalLogChannel
	{
		None = 0,
		IO = 1,
		Settings = 2,
		Threading = 4,
		Plugins = 8,
		Addons = 16,
		Assets = 32,
		UI = 64,
		ToolManager = 128,
		BinaryLogger = 256,
		BuildConfig = 512
	}
}
