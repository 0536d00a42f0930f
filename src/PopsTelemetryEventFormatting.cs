/*
 * Turns game events into telemetry entries. Each public method picks an event name and passes key
 * and value strings to Entry, which pairs them into the entry's keyValuePairs. The helpers write
 * numbers in the invariant culture, turn bools into lowercase words and cut played time to whole
 * minutes. Nothing here sends an entry; it is returned to the caller.
 */
using System;
using System.Globalization;
using ColossalFramework.PlatformServices;
using ColossalFramework.Plugins;
using PopsApi;
using UnityEngine;

/// <summary>
/// Builds the telemetry events the game reports: an event name and its values as text. Times
/// played are whole in-game minutes; numbers use the invariant culture.
/// </summary>
public static class PopsTelemetryEventFormatting
{
	private static PopsApiWrapper.TelemetryEntry Entry(string eventName, params string[] keysAndValues)
	{
		PopsApiWrapper.TelemetryEntry entry = new PopsApiWrapper.TelemetryEntry();
		entry.eventName = eventName;
		// Arguments are read as key, value pairs. A last key without a value is skipped, and a
		// null value is stored as an empty string, so Entry("e", "a", "1", "b") stores only a = 1.
		for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
		{
			entry.keyValuePairs[keysAndValues[i]] = keysAndValues[i + 1] ?? string.Empty;
		}
		return entry;
	}

	private static string Text(bool value)
	{
		// Gives lowercase words, where bool.ToString would give True or False.
		return value ? "true" : "false";
	}

	private static string Text(float value)
	{
		// The invariant culture keeps 1.5 as "1.5", where some locales would write "1,5".
		return value.ToString(CultureInfo.InvariantCulture);
	}

	private static string Minutes(TimeSpan played)
	{
		// The cast cuts toward zero: 90.9 minutes gives "90", and anything under a minute gives
		// "0".
		return ((long)played.TotalMinutes).ToString(CultureInfo.InvariantCulture);
	}

	public static string GetDlcName(SteamHelper.DLC dlc)
	{
		// Gives the enum's name, or its number when the value has no name.
		return dlc.ToString();
	}

	// A workshop mod goes by its item id, a local one by its name.
	public static string GetModName(PluginManager.PluginInfo pluginInfo)
	{
		if (pluginInfo.publishedFileID != PublishedFileId.invalid)
		{
			return pluginInfo.publishedFileID.ToString();
		}
		return pluginInfo.name;
	}

	public static PopsApiWrapper.TelemetryEntry HardwareReport()
	{
		// Screen.width and Screen.height are joined with an x, as in "1920x1080"; the counts and
		// memory sizes use the invariant culture.
		return Entry("hardware_report",
			"os", SystemInfo.operatingSystem,
			"cpu", SystemInfo.processorType,
			"cpu_count", SystemInfo.processorCount.ToString(CultureInfo.InvariantCulture),
			"memory", SystemInfo.systemMemorySize.ToString(CultureInfo.InvariantCulture),
			"gpu", SystemInfo.graphicsDeviceName,
			"gpu_version", SystemInfo.graphicsDeviceVersion,
			"gpu_memory", SystemInfo.graphicsMemorySize.ToString(CultureInfo.InvariantCulture),
			"resolution", Screen.width + "x" + Screen.height);
	}

	public static PopsApiWrapper.TelemetryEntry GameLanguage(string language, string osLanguage)
	{
		return Entry("game_language", "language", language, "os_language", osLanguage);
	}

	public static PopsApiWrapper.TelemetryEntry DLC(SteamHelper.DLC dlc, bool owned)
	{
		// Both the enum name and its number are sent, so a value without a name still shows its
		// id.
		return Entry("dlc", "dlc", GetDlcName(dlc), "dlc_id", ((int)dlc).ToString(CultureInfo.InvariantCulture), "owned", Text(owned));
	}

	public static PopsApiWrapper.TelemetryEntry BuildingPlaced(string gameId, SteamHelper.ExpansionBitMask expansion, SteamHelper.ModderPackBitMask modderPack, bool isCustomContent, SimulationManager.UpdateMode updateMode, TimeSpan played, string buildingName, float x, float z, string service)
	{
		// The x and z coordinates go through Text, so they keep a dot as the decimal sign.
		return Entry("building_placed",
			"game_id", gameId,
			"expansion", expansion.ToString(),
			"modder_pack", modderPack.ToString(),
			"custom", Text(isCustomContent),
			"mode", updateMode.ToString(),
			"time_played", Minutes(played),
			"building", buildingName,
			"x", Text(x),
			"z", Text(z),
			"service", service);
	}

	public static PopsApiWrapper.TelemetryEntry CityStats(string version, string gameId, string cash, string cashDelta, string happiness, string trafficFlow, string nights, string population)
	{
		// Every value arrives as a finished string and is passed on unchanged; the caller does the
		// formatting.
		return Entry("city_stats",
			"version", version,
			"game_id", gameId,
			"cash", cash,
			"cash_delta", cashDelta,
			"happiness", happiness,
			"traffic_flow", trafficFlow,
			"nights", nights,
			"population", population);
	}

	public static PopsApiWrapper.TelemetryEntry MilestoneReached(string gameId, MilestoneInfo info, TimeSpan played)
	{
		// A null milestone gives an empty name instead of failing.
		return Entry("milestone_reached", "game_id", gameId, "milestone", info != null ? info.name : string.Empty, "time_played", Minutes(played));
	}

	public static PopsApiWrapper.TelemetryEntry Playthrough(string gameId, SimulationManager.UpdateMode updateMode, string mapName, TimeSpan played, bool isStarting)
	{
		// isStarting only picks between the two event names; the values are the same for both.
		return Entry(isStarting ? "playthrough_start" : "playthrough_end",
			"game_id", gameId,
			"mode", updateMode.ToString(),
			"map", mapName,
			"time_played", Minutes(played));
	}

	public static PopsApiWrapper.TelemetryEntry ModUsed(PluginManager.PluginInfo pluginInfo)
	{
		return Entry("mod_used", "mod", GetModName(pluginInfo), "builtin", Text(pluginInfo.isBuiltin));
	}

	public static PopsApiWrapper.TelemetryEntry ScenarioStarted(string gameId, SteamHelper.DLC dlc, bool isCustom, TimeSpan played, string name)
	{
		// Only the start event carries custom; win and trigger appear only on the end event.
		return Entry("scenario_start",
			"game_id", gameId,
			"dlc", GetDlcName(dlc),
			"custom", Text(isCustom),
			"time_played", Minutes(played),
			"scenario", name);
	}

	public static PopsApiWrapper.TelemetryEntry ScenarioEnded(string gameId, SteamHelper.DLC dlc, TimeSpan played, string name, bool win, string trigger)
	{
		return Entry("scenario_end",
			"game_id", gameId,
			"dlc", GetDlcName(dlc),
			"time_played", Minutes(played),
			"scenario", name,
			"win", Text(win),
			"trigger", trigger);
	}

	public static PopsApiWrapper.TelemetryEntry UGCManaged(bool enabled, string name)
	{
		// The key order differs from the parameter order: content comes from name.
		return Entry("ugc_managed", "content", name, "enabled", Text(enabled));
	}

	public static PopsApiWrapper.TelemetryEntry ShortcutUsed(string gameId, SimulationManager.UpdateMode updateMode, string shortcut)
	{
		// mode is the update mode's enum name.
		return Entry("shortcut_used", "game_id", gameId, "mode", updateMode.ToString(), "shortcut", shortcut);
	}

	public static PopsApiWrapper.TelemetryEntry GuideMessageReceived(string gameId, string name)
	{
		return Entry("guide_message", "game_id", gameId, "guide", name);
	}

	public static PopsApiWrapper.TelemetryEntry RadioChannel(string gameId, string station, int seconds)
	{
		return Entry("radio_channel", "game_id", gameId, "station", station, "seconds", seconds.ToString(CultureInfo.InvariantCulture));
	}

	public static PopsApiWrapper.TelemetryEntry NewsFeedClicked(string message, uint appid)
	{
		// appid is unsigned and is written in the invariant culture next to the message text.
		return Entry("news_feed_clicked", "message", message, "app_id", appid.ToString(CultureInfo.InvariantCulture));
	}

	public static PopsApiWrapper.TelemetryEntry DayNightCycle(bool enabled)
	{
		return Entry("day_night_cycle", "enabled", Text(enabled));
	}

	public static PopsApiWrapper.TelemetryEntry PromotionAction(string promotionType, string product, string url, string position)
	{
		// The url is sent as given, together with the promotion type, product and position.
		return Entry("promotion_action", "type", promotionType, "product", product, "url", url, "position", position);
	}

	public static PopsApiWrapper.TelemetryEntry AchievementUnlocked(string gameId, string achievement, TimeSpan played)
	{
		// Time played goes through Minutes, as in the other game events.
		return Entry("achievement_unlocked", "game_id", gameId, "achievement", achievement, "time_played", Minutes(played));
	}

	public static PopsApiWrapper.TelemetryEntry AirlineAction(string gameId, TimeSpan played, string airline, string color, string action)
	{
		return Entry("airline_action",
			"game_id", gameId,
			"time_played", Minutes(played),
			"airline", airline,
			"color", color,
			"action", action);
	}

	public static PopsApiWrapper.TelemetryEntry VehicleChange(string gameId, string vehicleType, string skin)
	{
		return Entry("vehicle_change", "game_id", gameId, "type", vehicleType, "skin", skin);
	}

	public static PopsApiWrapper.TelemetryEntry DisasterProbability(float probability)
	{
		// The probability keeps the float's own text, so 0.25 stays "0.25"; nothing is rounded
		// here.
		return Entry("disaster_probability", "probability", Text(probability));
	}
}
