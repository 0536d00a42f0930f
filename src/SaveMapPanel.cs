using System;
using System.IO;
using ColossalFramework.IO;
using ColossalFramework.Packaging;

/// <summary>
/// The map editor's save panel. A map is saved as a package in the maps folder holding the
/// level and its MapMetaData; a saved map is not published, so it is not offered for new games
/// until it is.
/// </summary>
public class SaveMapPanel : LoadSavePanelBase<MapMetaData>
{
	private static string mapsFolder => Path.Combine(DataLocation.localApplicationData, "Maps");

	protected override void Refresh()
	{
		ListAssets(UserAssetType.MapMetaData, false, map => map.timeStamp);
	}

	// Ignored while loading or while another save of the map runs.
	public void AutoSave(string saveName)
	{
		SaveLevelPackage(saveName, mapsFolder, UserAssetType.MapMetaData, delegate(SimulationMetaData current, Package.Asset data)
		{
			MapMetaData map = new MapMetaData();
			map.mapName = saveName;
			map.environment = current != null ? current.m_environment : null;
			map.timeStamp = DateTime.Now;
			map.assetRef = data;
			return map;
		}, null);
	}
}
