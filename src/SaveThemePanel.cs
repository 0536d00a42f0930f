using System;
using System.IO;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Packaging;
using ColossalFramework.UI;

/// <summary>
/// The theme editor's save panel. A theme is saved as a package in the assets folder holding
/// its MapThemeMetaData, for the environment being edited.
/// </summary>
public class SaveThemePanel : LoadSavePanelBase<MapThemeMetaData>
{
	private UIListBox m_SaveList;

	private static string themesFolder => Path.Combine(DataLocation.localApplicationData, "Assets");

	protected override void Awake()
	{
		base.Awake();
		m_SaveList = Find<UIListBox>("SaveList");
	}

	protected override void Refresh()
	{
		ClearListing();
		foreach (Package.Asset asset in PackageManager.FilterAssets(UserAssetType.MapThemeMetaData))
		{
			if (asset == null || !asset.isEnabled)
			{
				continue;
			}
			try
			{
				MapThemeMetaData theme = asset.Instantiate<MapThemeMetaData>();
				AddToListing(asset.name, default(DateTime), asset, theme, false, false);
			}
			catch (Exception ex)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Serialization, "'" + asset.name + "' failed to load.\n" + ex);
			}
		}
		if (m_SaveList != null)
		{
			m_SaveList.items = GetListingItems();
		}
	}

	// Ignored while loading; the theme refers to itself by its package and asset name.
	public void AutoSave(string saveName)
	{
		if (!Singleton<LoadingManager>.exists || Singleton<LoadingManager>.instance.m_currentlyLoading)
		{
			return;
		}
		SimulationMetaData current = Singleton<SimulationManager>.instance.m_metaData;
		string packagePath = GetPackagePath(themesFolder, saveName);
		try
		{
			Package package = new Package(saveName);
			package.packageMainAsset = saveName;
			MapThemeMetaData theme = new MapThemeMetaData();
			theme.name = saveName;
			theme.environment = current != null ? current.m_environment : null;
			theme.mapThemeRef = saveName + "." + saveName;
			package.AddAsset(saveName, theme, UserAssetType.MapThemeMetaData, false);
			package.Save(packagePath, false);
		}
		catch (Exception ex)
		{
			if (File.Exists(packagePath))
			{
				File.Delete(packagePath);
			}
			CODebugBase<LogChannel>.Error(LogChannel.Core, "Saving " + saveName + " failed.\n" + ex);
			UIView.ForwardException(new IOException("Saving " + saveName + " failed.", ex));
		}
	}
}
