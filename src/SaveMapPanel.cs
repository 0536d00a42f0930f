using System;
using System.IO;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Packaging;
using ColossalFramework.UI;

/// <summary>
/// The map editor's save panel. A map is saved as a package in the maps folder holding the
/// level and its MapMetaData; a saved map is not published, so it is not offered for new games
/// until it is.
/// </summary>
public class SaveMapPanel : LoadSavePanelBase<MapMetaData>
{
	private static volatile bool m_IsSaving;

	private UIListBox m_SaveList;

	private static string mapsFolder => Path.Combine(DataLocation.localApplicationData, "Maps");

	protected override void Awake()
	{
		base.Awake();
		m_SaveList = Find<UIListBox>("SaveList");
	}

	protected override void Refresh()
	{
		ClearListing();
		foreach (Package.Asset asset in PackageManager.FilterAssets(UserAssetType.MapMetaData))
		{
			if (asset == null || !asset.isEnabled)
			{
				continue;
			}
			try
			{
				MapMetaData map = asset.Instantiate<MapMetaData>();
				AddToListing(asset.name, map.timeStamp, asset, map, true, false);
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

	// Ignored while loading or while another save of the map runs.
	public void AutoSave(string saveName)
	{
		if (!Singleton<LoadingManager>.exists || Singleton<LoadingManager>.instance.m_currentlyLoading || m_IsSaving)
		{
			return;
		}
		m_IsSaving = true;
		SimulationMetaData current = Singleton<SimulationManager>.instance.m_metaData;
		StartCoroutine(SaveLevelPackage(saveName, mapsFolder, UserAssetType.MapMetaData, delegate(Package package, Package.Asset data)
		{
			MapMetaData map = new MapMetaData();
			map.mapName = saveName;
			map.environment = current != null ? current.m_environment : null;
			map.timeStamp = DateTime.Now;
			map.assetRef = data;
			return map;
		}, delegate(bool saved)
		{
			m_IsSaving = false;
		}));
	}
}
