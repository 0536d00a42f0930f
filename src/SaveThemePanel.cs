using System.IO;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Packaging;

/// <summary>
/// The theme editor's save panel. A theme is saved as a package in the assets folder holding
/// its MapThemeMetaData, for the environment being edited.
/// </summary>
public class SaveThemePanel : LoadSavePanelBase<MapThemeMetaData>
{
	private static string themesFolder => Path.Combine(DataLocation.localApplicationData, "Assets");

	protected override void Refresh()
	{
		ListAssets(UserAssetType.MapThemeMetaData, false, null);
	}

	// Ignored while loading; the theme refers to itself by its package and asset name.
	public void AutoSave(string saveName)
	{
		if (!Singleton<LoadingManager>.exists || Singleton<LoadingManager>.instance.m_currentlyLoading)
		{
			return;
		}
		SimulationMetaData current = Singleton<SimulationManager>.instance.m_metaData;
		SavePackage(themesFolder, saveName, saveName, delegate(Package package)
		{
			MapThemeMetaData theme = new MapThemeMetaData();
			theme.name = saveName;
			theme.environment = current != null ? current.m_environment : null;
			theme.mapThemeRef = saveName + "." + saveName;
			package.AddAsset(saveName, theme, UserAssetType.MapThemeMetaData, false);
		});
	}
}
