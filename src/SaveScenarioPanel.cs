using System;
using System.IO;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Packaging;
using ColossalFramework.UI;

/// <summary>
/// The scenario editor's save panel. A scenario is saved as a package in the maps folder
/// holding the level and its ScenarioMetaData; it is not published until it is.
/// </summary>
public class SaveScenarioPanel : LoadSavePanelBase<ScenarioMetaData>
{
	private static volatile bool m_IsSaving;

	private UIListBox m_SaveList;

	private static string scenariosFolder => Path.Combine(DataLocation.localApplicationData, "Maps");

	protected override void Awake()
	{
		base.Awake();
		m_SaveList = Find<UIListBox>("SaveList");
	}

	protected override void Refresh()
	{
		ClearListing();
		foreach (Package.Asset asset in PackageManager.FilterAssets(UserAssetType.ScenarioMetaData))
		{
			if (asset == null || !asset.isEnabled)
			{
				continue;
			}
			try
			{
				ScenarioMetaData scenario = asset.Instantiate<ScenarioMetaData>();
				AddToListing(asset.name, default(DateTime), asset, scenario, false, false);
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

	// Ignored while loading or while another save runs; onSaved, when given, is told once the
	// package is written.
	public void AutoSave(string saveName, Action onSaved)
	{
		if (!Singleton<LoadingManager>.exists || Singleton<LoadingManager>.instance.m_currentlyLoading || m_IsSaving)
		{
			return;
		}
		m_IsSaving = true;
		SimulationMetaData current = Singleton<SimulationManager>.instance.m_metaData;
		StartCoroutine(SaveLevelPackage(saveName, scenariosFolder, UserAssetType.ScenarioMetaData, delegate(Package package, Package.Asset data)
		{
			ScenarioMetaData scenario = new ScenarioMetaData();
			scenario.scenarioName = saveName;
			scenario.cityName = current != null ? current.m_CityName : null;
			scenario.environment = current != null ? current.m_environment : null;
			scenario.assetRef = data;
			return scenario;
		}, delegate(bool saved)
		{
			m_IsSaving = false;
			if (saved && onSaved != null)
			{
				onSaved();
			}
		}));
	}
}
