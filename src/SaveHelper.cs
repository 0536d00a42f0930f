using System;
using ColossalFramework;
using ColossalFramework.Packaging;

/// <summary>
/// What the menus ask of the packaged saves, maps and scenarios. Disabled assets and saves from
/// the demo folder don't count; a package whose metadata can't be read is logged and skipped.
/// </summary>
public static class SaveHelper
{
	// Extension of the raw level file that a save package wraps.
	public const string SaveExtension = ".sav";

	public static bool AreThereSaveGames()
	{
		foreach (Package.Asset asset in PackageManager.FilterAssets(UserAssetType.SaveGameMetaData))
		{
			if (asset != null && asset.isEnabled && !PackageHelper.IsDemoModeSave(asset))
			{
				return true;
			}
		}
		return false;
	}

	public static bool AreThereMaps()
	{
		foreach (Package.Asset asset in PackageManager.FilterAssets(UserAssetType.MapMetaData))
		{
			MapMetaData map = Read<MapMetaData>(asset);
			if (map != null && map.isPublished)
			{
				return true;
			}
		}
		return false;
	}

	public static bool AreTherePublishedScenarios()
	{
		foreach (Package.Asset asset in PackageManager.FilterAssets(UserAssetType.ScenarioMetaData))
		{
			ScenarioMetaData scenario = Read<ScenarioMetaData>(asset);
			if (scenario != null && scenario.isPublished)
			{
				return true;
			}
		}
		return false;
	}

	// The save with the newest time stamp, or null when there is none.
	public static Package.Asset GetLatestSaveGame()
	{
		Package.Asset latest = null;
		DateTime latestTime = DateTime.MinValue;
		foreach (Package.Asset asset in PackageManager.FilterAssets(UserAssetType.SaveGameMetaData))
		{
			if (asset == null || PackageHelper.IsDemoModeSave(asset))
			{
				continue;
			}
			SaveGameMetaData save = Read<SaveGameMetaData>(asset);
			if (save != null && (latest == null || save.timeStamp > latestTime))
			{
				latest = asset;
				latestTime = save.timeStamp;
			}
		}
		return latest;
	}

	private static T Read<T>(Package.Asset asset) where T : MetaData
	{
		if (asset == null || !asset.isEnabled)
		{
			return null;
		}
		try
		{
			return asset.Instantiate<T>();
		}
		catch (Exception ex)
		{
			CODebugBase<LogChannel>.Error(LogChannel.Serialization, "'" + asset.name + "' failed to load.\n" + ex);
			return null;
		}
	}
}
