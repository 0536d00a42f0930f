using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Plugins;
using ColossalFramework.Threading;

/// <summary>
/// The framework's start-up, run by Starter: the product's data folder, the framework's log
/// channels, the input settings file, the main thread's dispatcher and the plug-in manager.
/// </summary>
public static class BootStrapper
{
	private static bool s_Preloaded;

	private static bool s_Booted;

	/// <summary>
	/// Runs once the platform SDK is up: settles the data folder (moving one left under the
	/// former product name) before any settings file is read from it.
	/// </summary>
	public static void Preload()
	{
		if (s_Preloaded)
		{
			return;
		}
		s_Preloaded = true;
		CODebugBase<InternalLogChannel>.Log(InternalLogChannel.IO, "Data folder: " + DataLocation.localApplicationData);
	}

	/// <summary>
	/// The log switches apply on every call; the rest runs once. Must run on the engine's main
	/// thread, which the dispatcher takes as its own on first use.
	/// </summary>
	public static void Boot(InternalLogChannel channels, bool verbose)
	{
		CODebugBase<InternalLogChannel>.verbose = verbose;
		CODebugBase<InternalLogChannel>.EnableChannels(channels);
		if (s_Booted)
		{
			return;
		}
		s_Booted = true;
		// Preload is skipped when the platform SDK fails to start.
		Preload();
		GameSettings.AddSettingsFile(new SettingsFile
		{
			fileName = Settings.inputSettingsFile
		});
		Dispatcher dispatcher = ThreadHelper.dispatcher;
		CODebugBase<InternalLogChannel>.Log(InternalLogChannel.Threading, "Main thread dispatcher set up: " + dispatcher.GetType().Name);
		Singleton<PluginManager>.Ensure();
	}
}
