using System;
using ColossalFramework;
using ColossalFramework.Plugins;
using ICities;
using UnityEngine;

/// <summary>
/// Checks the mods after they load: every enabled mod must bring one IUserMod, whose instance is
/// created here so the mod counts as running.
/// </summary>
public static class PluginHelper
{
	public static void ValidatePlugins()
	{
		foreach (PluginManager.PluginInfo info in Singleton<PluginManager>.instance.GetPluginsInfo())
		{
			if (!info.isEnabled)
			{
				continue;
			}
			try
			{
				IUserMod[] mods = info.GetInstances<IUserMod>();
				if (mods.Length == 0)
				{
					DebugOutputPanel.AddMessage(PluginManager.MessageType.Error, "The mod has no IUserMod and does nothing: " + info);
				}
				else if (!info.madeForCurrentGameVersion)
				{
					DebugOutputPanel.AddMessage(PluginManager.MessageType.Warning, "The mod was made for an older game version: " + info);
				}
			}
			catch (Exception ex)
			{
				// Creating the instances runs the mod's code; a failing mod is reported and the
				// others are still checked.
				Debug.LogException(ex);
				DebugOutputPanel.AddMessage(PluginManager.MessageType.Error, "The mod failed to start: " + info + " " + ex.Message);
			}
		}
	}
}
