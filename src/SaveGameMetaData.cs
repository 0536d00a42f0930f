using System;
using ColossalFramework.Packaging;

/// <summary>
/// What a save package tells about the city it holds: shown in the load list, and the asset
/// references to the data and the snapshots.
/// </summary>
public class SaveGameMetaData : MetaData
{
	public struct ModInfo
	{
		public string modName;

		public ulong modWorkshopID;
	}

	public struct AssetInfo
	{
		public string assetName;

		public ulong assetWorkshopID;
	}

	public string cityName;

	public string environment;

	public string mapThemeRef;

	public DateTime timeStamp;

	// Already formatted for the load list, as the panels' wrappers give them.
	public string population;

	public string cash;

	public bool achievementsDisabled;

	public Package.Asset assetRef;

	public Package.Asset imageRef;

	public Package.Asset steamPreviewRef;

	public ModInfo[] mods;

	public AssetInfo[] assets;

	public override DateTime getTimeStamp
	{
		get
		{
			return timeStamp;
		}
	}

	public override string[] getTags
	{
		get
		{
			return Tags(environment);
		}
	}
}
