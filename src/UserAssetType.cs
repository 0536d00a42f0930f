using ColossalFramework.Packaging;

/// <summary>
/// The game's own kinds of package assets, numbered after the framework's.
/// </summary>
public static class UserAssetType
{
	public static readonly Package.AssetType SaveGameMetaData = 100;

	public static readonly Package.AssetType MapMetaData = 101;

	public static readonly Package.AssetType CustomAssetMetaData = 102;

	public static readonly Package.AssetType DistrictStyleMetaData = 103;

	public static readonly Package.AssetType ColorCorrection = 104;

	public static readonly Package.AssetType MapThemeMetaData = 105;

	public static readonly Package.AssetType ScenarioMetaData = 106;
}
